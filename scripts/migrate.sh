#!/usr/bin/env bash
# Applies ZalraNex's EF Core migrations to a PostgreSQL database, creating the database when it is
# missing (dotnet-ef, installed as a local tool from .config/dotnet-tools.json).
#
# Usage: scripts/migrate.sh [connection-string] [target-migration]
#   connection-string  defaults to $ConnectionStrings__DefaultConnection, then to
#                      ConnectionStrings:DefaultConnection in RennoRex/appsettings.json
#   target-migration   migrate up or down to this migration (e.g. FirstMigration); default: the latest
set -euo pipefail
cd "$(dirname "$0")/.."

conn="${1:-${ConnectionStrings__DefaultConnection:-}}"
if [ -z "$conn" ]; then
  conn="$(python3 -c 'import json; print(json.load(open("RennoRex/appsettings.json"))["ConnectionStrings"]["DefaultConnection"])')"
fi

dotnet tool restore >/dev/null
dotnet restore ZalraNex/ZalraNex.csproj >/dev/null
dotnet ef database update ${2:+"$2"} --project ZalraNex/ZalraNex.csproj --context AppDbContext --connection "$conn"
