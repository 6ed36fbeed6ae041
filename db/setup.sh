#!/usr/bin/env bash
# Installs (when missing) and starts MariaDB, creates the sqlspmapping database and user, loads db/schema.sql.
set -e
cd "$(dirname "$0")"
if ! dpkg -s mariadb-server >/dev/null 2>&1
then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
service mariadb start
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS sqlspmapping;
CREATE USER IF NOT EXISTS 'sqlspmapping'@'localhost' IDENTIFIED BY 'sqlspmapping';
GRANT ALL PRIVILEGES ON sqlspmapping.* TO 'sqlspmapping'@'localhost';
SQL
mariadb sqlspmapping < schema.sql
