#!/usr/bin/env bash
# PostgreSQL for the PostgreSQL company-database test: installs the server when missing, runs one
# cluster listening on 127.0.0.1 only, and gives the role renlara (password renlara, allowed to
# create databases) a database renlara_test. Safe to run again; exports nothing.
set -euo pipefail

if ! command -v pg_lsclusters >/dev/null 2>&1 || [ -z "$(ls /usr/lib/postgresql 2>/dev/null)" ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update
  apt-get install -y postgresql
fi

version=$(ls /usr/lib/postgresql | sort -V | tail -n 1)

if ! pg_lsclusters -h | awk '{print $1" "$2}' | grep -qx "$version main"; then
  pg_createcluster "$version" main
fi

conf_dir="/etc/postgresql/$version/main"
# Only the loopback address; the test connects over TCP with a password.
sed -i "s/^#\?listen_addresses *=.*/listen_addresses = '127.0.0.1'/" "$conf_dir/postgresql.conf"
grep -q "^listen_addresses = '127.0.0.1'" "$conf_dir/postgresql.conf" \
  || echo "listen_addresses = '127.0.0.1'" >> "$conf_dir/postgresql.conf"

if pg_lsclusters -h | awk -v v="$version" '$1 == v && $2 == "main" {print $4}' | grep -q online; then
  pg_ctlcluster "$version" main restart
else
  pg_ctlcluster "$version" main start
fi

for _ in $(seq 1 30); do
  if runuser -u postgres -- pg_isready -h 127.0.0.1 -p 5432 -q; then break; fi
  sleep 1
done
runuser -u postgres -- pg_isready -h 127.0.0.1 -p 5432

psql_admin() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qAt "$@"; }

psql_admin -c "DO \$\$ BEGIN
  IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'renlara') THEN
    CREATE ROLE renlara LOGIN CREATEDB PASSWORD 'renlara';
  ELSE
    ALTER ROLE renlara LOGIN CREATEDB PASSWORD 'renlara';
  END IF;
END \$\$;"
# DROP DATABASE ... WITH (FORCE) in the test's cleanup also ends an autovacuum worker busy in the
# new database, which takes pg_signal_backend.
psql_admin -c "GRANT pg_signal_backend TO renlara"

if [ "$(psql_admin -c "SELECT 1 FROM pg_database WHERE datname = 'renlara_test'")" != "1" ]; then
  psql_admin -c "CREATE DATABASE renlara_test OWNER renlara"
fi
