#!/usr/bin/env bash
# Starts RennoRex (the web API) on a loopback port: the local PostgreSQL, Redis and outside-servers stand-in it needs
# (scripts/services.sh), the database schema (ZalraNex's migrations), then the server.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/services.sh
bash scripts/migrate.sh
exec dotnet run --project RennoRex/RennoRex.csproj --urls "${RENNOREX_URLS:-http://127.0.0.1:5080}"
