#!/usr/bin/env bash
# Starts PostgreSQL and prepares the TrackIt database: the roles trackit and trackitrpt
# (passwords as in src/config/TrackIt.config), the database trackit and db/schema.sql.
# It can run again without harm.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update && apt-get install -y postgresql
fi
if ! pg_isready -q -h localhost; then
    # A server that was killed leaves its socket lock behind, and a new one refuses to start on it.
    rm -f /var/run/postgresql/.s.PGSQL.5432.lock
    pg_ctlcluster 15 main start
fi

as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }

for role in trackit trackitrpt; do
    as_postgres -c "DO \$\$ BEGIN
        IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = '$role') THEN CREATE ROLE $role LOGIN; END IF;
        ALTER ROLE $role PASSWORD '$role'; END \$\$;"
done
if [ -z "$(as_postgres -tA -c "SELECT 1 FROM pg_database WHERE datname = 'trackit'")" ]; then
    as_postgres -c "CREATE DATABASE trackit OWNER trackit"
fi
PGPASSWORD=trackit PGOPTIONS="-c client_min_messages=warning" psql -v ON_ERROR_STOP=1 -q -h localhost -U trackit -d trackit -f schema.sql
