#!/usr/bin/env bash
# Stand-in for the shop-floor Oracle server EZSHOPFLOOR: MariaDB in Oracle mode on 127.0.0.1:3306
# (a running one is reused), with the database and the account that RunCard's connection string
# names, and db/schema.sql loaded afresh; SQL files given as arguments are loaded after it.
# Installs what the runs need when missing: MariaDB, and Mono and Xvfb for the library itself.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
missing=""
for package in mono-complete mariadb-server xvfb; do
  dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
# Strict, as Oracle refuses a value that does not fit its column.
mode="ORACLE,STRICT_ALL_TABLES"
# RunCard's SQL mixes the case of table names: a server without lower_case_table_names=1 is
# stopped and started again with it.
if mariadb-admin ping --silent >/dev/null 2>&1 && [ "$(mariadb -N -e 'SELECT @@lower_case_table_names')" != 1 ]; then
  mariadb-admin shutdown
fi
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  nohup mariadbd --user=mysql --bind-address=127.0.0.1 --port=3306 --sql-mode="$mode" \
    --lower-case-table-names=1 >/tmp/mariadbd.log 2>&1 &
  for second in $(seq 60); do
    mariadb-admin ping --silent >/dev/null 2>&1 && break
    sleep 1
  done
fi
mariadb -e "SET GLOBAL sql_mode = '$mode';
  DROP DATABASE IF EXISTS ezshopfloor;
  CREATE DATABASE ezshopfloor CHARACTER SET utf8mb4;
  CREATE USER IF NOT EXISTS '<user>'@'%' IDENTIFIED BY '<password>';
  GRANT ALL ON ezshopfloor.* TO '<user>'@'%';"
for file in "$root/db/schema.sql" "$@"; do
  mariadb ezshopfloor < "$file"
done
