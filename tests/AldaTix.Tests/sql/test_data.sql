-- Test data for SqlProviders1Tests, loaded after db/schema.sql.
CREATE TABLE items
(
    id INT NOT NULL,
    name NVARCHAR(50) NOT NULL,
    price FLOAT NULL
)
GO
INSERT INTO items (id, name, price) VALUES (1, 'pen', 1.5), (2, 'ink', NULL), (3, 'pad', 4.25)
GO
CREATE PROCEDURE sp_get_items @min_id INT, @name_like NVARCHAR(50) AS
SELECT id, name, price FROM items WHERE id >= @min_id AND name LIKE @name_like ORDER BY id
GO
CREATE PROCEDURE sp_get_logs AS
SELECT mess_desc FROM logs
GO
