-- The schema that the tests and the example run against; safe to load again.
CREATE TABLE IF NOT EXISTS customer
(
	id INT AUTO_INCREMENT PRIMARY KEY,
	name VARCHAR(50) NOT NULL CHECK (name <> ''),
	email VARCHAR(80) NULL
);

DROP PROCEDURE IF EXISTS customer_add;
CREATE PROCEDURE customer_add(p_name VARCHAR(50), p_email VARCHAR(80))
	INSERT INTO customer (name, email) VALUES (p_name, p_email);

DROP PROCEDURE IF EXISTS customer_list;
CREATE PROCEDURE customer_list()
	SELECT id, name, email FROM customer ORDER BY id;
