CREATE TABLE ABPrincipals
(
    PrincipalID BIGINT PRIMARY KEY,
    LoginName NVARCHAR(256),
    PrincipalName NVARCHAR(256),
    Password NVARCHAR(256),
    DomainID BIGINT
);
CREATE TABLE ABMobileSettings
(
    PrincipalID BIGINT PRIMARY KEY,
    RightGrouping NVARCHAR(MAX),
    CenterGrouping NVARCHAR(MAX),
    LeftGrouping NVARCHAR(MAX)
);
