#!/usr/bin/env bash
# Stand-in application server: stop. Ends the AppServer process group whose PID start.sh wrote and stops
# the private PostgreSQL cluster (unless --server-only). The cluster's data stays for the next start.
set -uo pipefail
STATE="${APPSRV_STATE:-/tmp/appsrv}"
PGBIN="${PGBIN:-/usr/lib/postgresql/15/bin}"
if [ -f "$STATE/appserver.pid" ]; then
  pid="$(cat "$STATE/appserver.pid")"
  if kill -0 "$pid" 2>/dev/null; then
    kill -- -"$pid" 2>/dev/null || kill "$pid"
    for i in $(seq 1 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
    kill -0 "$pid" 2>/dev/null && kill -9 -- -"$pid"
  fi
  rm -f "$STATE/appserver.pid"
fi
[ "${1:-}" = "--server-only" ] && exit 0
if [ -f "$STATE/pgdata/PG_VERSION" ]; then
  if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$PGBIN/pg_ctl" -D "$STATE/pgdata" -m fast -w stop >/dev/null 2>&1
  else "$PGBIN/pg_ctl" -D "$STATE/pgdata" -m fast -w stop >/dev/null 2>&1; fi
fi
exit 0
