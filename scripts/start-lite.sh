#!/usr/bin/env bash
# Starts the Lite server (ZenbeZo.Host) on 127.0.0.1:5187. On Windows and macOS the host runs as it
# is; Linux has no OS key store, so there it runs through the launcher in stubs/ZenbeZo.Host.Launcher.
# The store folder comes from Lite:StorePath (e.g. Lite__StorePath=/some/folder), else the default.
set -euo pipefail
cd "$(dirname "$0")/.."
case "$(uname -s)" in
  Linux) exec dotnet run --project stubs/ZenbeZo.Host.Launcher/ZenbeZo.Host.Launcher.csproj ;;
  *) exec dotnet run --project ZenbeZo.Host/ZenbeZo.Host.csproj ;;
esac
