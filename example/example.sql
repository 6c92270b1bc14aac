-- The example's own procedure, loaded after db/schema.sql: reads the log table back.
CREATE PROCEDURE sp_get_logs AS
SELECT mess_desc FROM logs
GO
