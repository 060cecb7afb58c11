#!/usr/bin/env bash
# Installs (where missing) and starts the local services that the tests and RennoRex need:
# PostgreSQL 15 on 127.0.0.1:$PGPORT, Redis on 127.0.0.1:$REDIS_PORT, and the stand-in for outside
# servers (stubs/OutsideServices: SMTP on 127.0.0.1:1025, HTTP on 127.0.0.1:5999). Safe to run again.
set -euo pipefail

PGPORT="${PGPORT:-5432}"
REDIS_PORT="${REDIS_PORT:-6379}"
PG_DATA_DIR="${PG_DATA_DIR:-/tmp/program-pgdata}"
PG_BIN="${PG_BIN:-/usr/lib/postgresql/15/bin}"

as_root() { if [ "$(id -u)" = 0 ]; then "$@"; else sudo "$@"; fi; }

missing=()
command -v redis-server >/dev/null || missing+=(redis-server)
command -v pdftotext >/dev/null || missing+=(poppler-utils)
[ -d /usr/share/fonts/truetype/dejavu ] || missing+=(fonts-dejavu-core)
if [ "${#missing[@]}" -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  as_root apt-get install -y -q --no-install-recommends "${missing[@]}" \
    || { as_root apt-get update && as_root apt-get install -y -q --no-install-recommends "${missing[@]}"; }
fi

# PostgreSQL: a cluster of its own, trusting loopback connections.
if ! "$PG_BIN/pg_isready" -h 127.0.0.1 -p "$PGPORT" -q; then
  run_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
  if [ ! -f "$PG_DATA_DIR/PG_VERSION" ]; then
    mkdir -p "$PG_DATA_DIR"
    [ "$(id -u)" = 0 ] && chown postgres:postgres "$PG_DATA_DIR"
    run_pg "$PG_BIN/initdb" -D "$PG_DATA_DIR" -U postgres --auth=trust -E UTF8 >/dev/null
  fi
  run_pg "$PG_BIN/pg_ctl" -D "$PG_DATA_DIR" -l "$PG_DATA_DIR/server.log" -w \
    -o "-p $PGPORT -k /tmp -c listen_addresses=127.0.0.1 -c max_connections=300" start >/dev/null
fi

# Redis: in memory only.
if ! (exec 3<>"/dev/tcp/127.0.0.1/$REDIS_PORT") 2>/dev/null; then
  redis-server --bind 127.0.0.1 --port "$REDIS_PORT" --save '' --appendonly no --daemonize yes >/dev/null
fi
# The outside-servers stand-in, built into a folder of its own so that later builds leave it alone.
if ! (exec 3<>/dev/tcp/127.0.0.1/5999) 2>/dev/null; then
  OUTSIDE_BIN="${OUTSIDE_BIN:-/tmp/program-outside-services-bin}"
  dotnet build "$(dirname "$0")/../stubs/OutsideServices/OutsideServices.csproj" --disable-build-servers -nologo -v q -clp:ErrorsOnly -o "$OUTSIDE_BIN"
  (cd "$OUTSIDE_BIN" && setsid nohup dotnet OutsideServices.dll >outside-services.log 2>&1 </dev/null &)
  for _ in $(seq 120); do (exec 3<>/dev/tcp/127.0.0.1/5999) 2>/dev/null && break; sleep 0.5; done
fi
echo "services: PostgreSQL on 127.0.0.1:$PGPORT, Redis on 127.0.0.1:$REDIS_PORT, outside-servers stand-in on 127.0.0.1:1025 and :5999"
