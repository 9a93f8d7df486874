#!/usr/bin/env bash
# Stand-in of the Pohoda/XGate server: installs PostgreSQL 15 from Debian when missing, starts the
# cluster "15 main", creates the role xgate (password xgate, may create databases) and its database
# xgate, and loads schema.sql; with --sample also sample.sql.
set -euo pipefail
cd "$(dirname "$0")"
if [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 >/dev/null
fi
pg_lsclusters -h | grep -q '^15 main' || pg_createcluster 15 main >/dev/null
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
as_postgres() { runuser -u postgres -- psql -qtAX "$@"; }
[ "$(as_postgres -c "select 1 from pg_roles where rolname = 'xgate'")" = 1 ] \
  || as_postgres -c "create role xgate login createdb password 'xgate'"
[ "$(as_postgres -c "select 1 from pg_database where datname = 'xgate'")" = 1 ] \
  || as_postgres -c "create database xgate owner xgate"
export PGPASSWORD=xgate
psql -h localhost -U xgate -d xgate -qX -v ON_ERROR_STOP=1 -f schema.sql
if [ "${1:-}" = "--sample" ]; then
  psql -h localhost -U xgate -d xgate -qX -v ON_ERROR_STOP=1 -f sample.sql
fi
