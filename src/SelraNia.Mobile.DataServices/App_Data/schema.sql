CREATE TABLE ABPrincipals
(
    PrincipalID BIGINT NOT NULL PRIMARY KEY,
    LoginName NVARCHAR(256) NOT NULL,
    PrincipalName NVARCHAR(256) NOT NULL,
    Password NVARCHAR(256) NOT NULL,
    DomainID BIGINT NOT NULL
);
CREATE TABLE ABMobileSettings
(
    PrincipalID BIGINT NOT NULL PRIMARY KEY,
    RightGrouping NVARCHAR(MAX),
    CenterGrouping NVARCHAR(MAX),
    LeftGrouping NVARCHAR(MAX)
);
