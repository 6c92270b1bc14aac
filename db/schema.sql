-- Log messages written by SqlProviders1 when a call fails.
-- Plain T-SQL that SQL Server takes and that the SQL Server stand-in (stubs/SqlServer) runs on SQLite.
CREATE TABLE logs
(
    mess_desc NVARCHAR(4000) NULL
)
GO
CREATE PROCEDURE sp_set_logs @mess_desc NVARCHAR(4000) AS
INSERT INTO logs (mess_desc) VALUES (@mess_desc)
GO
