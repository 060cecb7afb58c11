#!/usr/bin/env bash
# Builds the solution and runs every test project, after starting the services they need.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/services.sh
dotnet build Program.sln -nologo -v q -clp:ErrorsOnly
dotnet test Program.sln --no-build -nologo
