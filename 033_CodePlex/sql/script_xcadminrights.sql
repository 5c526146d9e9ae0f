-- Gives the ControlPoint service accounts their rights on xcAdmin: a Windows login for each account that
-- has none, a user in xcAdmin and the db_owner role. Run by the installer's SQL step after
-- script_xcadmin.sql, which passes the application pool account as @ApplicationServiceAccount and the
-- Central Administration account as @CentralAdminServiceAccount; an empty account is left out.
USE [xcAdmin]
GO
IF ISNULL(@ApplicationServiceAccount, '') <> ''
BEGIN
    IF NOT EXISTS (SELECT name FROM master.dbo.syslogins WHERE name = @ApplicationServiceAccount)
        EXEC sp_grantlogin @ApplicationServiceAccount
    IF NOT EXISTS (SELECT name FROM sysusers WHERE name = @ApplicationServiceAccount)
        EXEC sp_grantdbaccess @ApplicationServiceAccount
    EXEC sp_addrolemember 'db_owner', @ApplicationServiceAccount
END
GO
IF ISNULL(@CentralAdminServiceAccount, '') <> ''
BEGIN
    IF NOT EXISTS (SELECT name FROM master.dbo.syslogins WHERE name = @CentralAdminServiceAccount)
        EXEC sp_grantlogin @CentralAdminServiceAccount
    IF NOT EXISTS (SELECT name FROM sysusers WHERE name = @CentralAdminServiceAccount)
        EXEC sp_grantdbaccess @CentralAdminServiceAccount
    EXEC sp_addrolemember 'db_owner', @CentralAdminServiceAccount
END
GO
