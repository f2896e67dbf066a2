#!/usr/bin/env bash
# Builds mama and runs its tests against a throw-away MariaDB server on 127.0.0.1, stopped at the end.
set -eu
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null || ! command -v mariadb-install-db >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
port=3307
data=$(mktemp -d)
mariadb-install-db --no-defaults --user=root --datadir="$data" --skip-test-db >/dev/null
mariadbd --no-defaults --user=root --datadir="$data" --socket="$data/sock" --pid-file="$data/pid" \
  --bind-address=127.0.0.1 --port="$port" >"$data.log" 2>&1 &
pid=$!
trap 'kill "$pid"; wait "$pid" || true; rm -rf "$data" "$data.log"' EXIT
sql() { mariadb --no-defaults --socket="$data/sock" -uroot "$@"; }
for _ in $(seq 60); do sql -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 1; done
# A fresh data folder holds anonymous users at 'localhost' that would hide 'mama'@'%'.
sql <<'SQL'
DELETE FROM mysql.global_priv WHERE User = '';
FLUSH PRIVILEGES;
CREATE DATABASE mama;
CREATE USER 'mama'@'%' IDENTIFIED BY 'mama';
GRANT ALL ON mama.* TO 'mama'@'%';
SQL
export MAMA_TEST_CONNSTR="Server=127.0.0.1;Port=$port;Database=mama;User Id=mama;Password=mama;CharSet=utf8"
dotnet test tests
