-- Base de datos del ejemplo y de las pruebas. Se carga como root: mariadb < db/backend.sql
CREATE DATABASE IF NOT EXISTS backend;
CREATE USER IF NOT EXISTS 'backend'@'localhost' IDENTIFIED BY 'backend';
GRANT ALL PRIVILEGES ON backend.* TO 'backend'@'localhost';
USE backend;

DROP TABLE IF EXISTS articulo;
CREATE TABLE articulo (
    id INT PRIMARY KEY,
    nombre VARCHAR(50),
    precio DECIMAL(10,2)
);
INSERT INTO articulo VALUES (1, 'Lapiz', 5.50), (2, 'Cuaderno', 32.00), (3, 'Regla', 12.75);

-- Renglones con precio mayor o igual al dado
CREATE OR REPLACE PROCEDURE sp_articulos(IN p_precio DECIMAL(10,2))
    SELECT id, nombre, precio FROM articulo WHERE precio >= p_precio ORDER BY id;

-- Cuantos renglones tienen precio mayor o igual al dado
CREATE OR REPLACE PROCEDURE sp_cuenta_articulos(IN p_precio DECIMAL(10,2))
    SELECT COUNT(*) FROM articulo WHERE precio >= p_precio;

CREATE OR REPLACE PROCEDURE sp_agrega_articulo(IN p_id INT, IN p_nombre VARCHAR(50), IN p_precio DECIMAL(10,2))
    INSERT INTO articulo VALUES (p_id, p_nombre, p_precio);

-- p_total entra como cantidad y sale como precio por cantidad
CREATE OR REPLACE PROCEDURE sp_total(IN p_id INT, OUT p_nombre VARCHAR(50), INOUT p_total DECIMAL(10,2))
    SELECT nombre, precio * p_total INTO p_nombre, p_total FROM articulo WHERE id = p_id;
