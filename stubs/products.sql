CREATE TABLE products (code TEXT, name TEXT, price REAL);
INSERT INTO products VALUES ('A1', 'Bolt, "large"', 1.5), ('B2', 'Käse', 2.25), ('C3', NULL, 3.75);
