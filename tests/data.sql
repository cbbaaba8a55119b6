INSERT INTO ABPrincipals VALUES (1, 'anna', 'Anna Berg', 'secret', 1), (2, 'bob', 'Bob Lind', 'hunter2', 2);
