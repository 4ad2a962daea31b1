#!/usr/bin/env bash
# Stand-in application server: start. Creates (if missing) a private PostgreSQL 15 cluster, loads
# schema.sql + seed.sql into a fresh database, starts `mono AppServer.exe` in the background and waits
# until its port answers. Port and connection come from AppServer's App.config. Builds nothing: the
# solution build has already built AppServer.exe (Release preferred, else Debug; APPSRV_EXE overrides).
# Runtime files go to $APPSRV_STATE (default /tmp/appsrv): pgdata/, pg.log, appserver.log, appserver.pid.
set -euo pipefail
HERE="$(cd "$(dirname "$0")" && pwd)"
STATE="${APPSRV_STATE:-/tmp/appsrv}"
PGBIN="${PGBIN:-/usr/lib/postgresql/15/bin}"
EXE="${APPSRV_EXE:-}"
if [ -z "$EXE" ]; then
  for c in Release Debug; do [ -f "$HERE/bin/$c/net48/AppServer.exe" ] && { EXE="$HERE/bin/$c/net48/AppServer.exe"; break; }; done
fi
[ -n "$EXE" ] && [ -f "$EXE" ] || { echo "start.sh: AppServer.exe not built" >&2; exit 1; }
CONFIG="$EXE.config"; [ -f "$CONFIG" ] || CONFIG="$HERE/App.config"

setting() { sed -n "s/.*<add key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$CONFIG" | head -1; }
PORT="$(setting Port)"; PORT="${PORT:-18080}"
# Conn: host,port,service,user,password (the service is the database's name).
IFS=, read -r DBHOST DBPORT DBNAME DBUSER DBPASS <<<"$(setting Conn)"
DBHOST="${DBHOST:-127.0.0.1}"; DBPORT="${DBPORT:-5432}"

mkdir -p "$STATE"
"$HERE/stop.sh" --server-only || true

as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
PGDATA="$STATE/pgdata"
if [ ! -f "$PGDATA/PG_VERSION" ]; then
  mkdir -p "$PGDATA"; [ "$(id -u)" = 0 ] && chown postgres:postgres "$STATE" "$PGDATA"
  as_pg "$PGBIN/initdb" -D "$PGDATA" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >/dev/null
fi
[ "$(id -u)" = 0 ] && chown postgres:postgres "$STATE"
if ! as_pg "$PGBIN/pg_ctl" -D "$PGDATA" status >/dev/null 2>&1; then
  as_pg "$PGBIN/pg_ctl" -D "$PGDATA" -l "$STATE/pg.log" -w -t 60 \
    -o "-p $DBPORT -c listen_addresses=$DBHOST -k $STATE" start >/dev/null
fi
export PGOPTIONS="-c client_min_messages=warning"
PSQL=(psql -X -q -v ON_ERROR_STOP=1 -h "$DBHOST" -p "$DBPORT")
as_pg "${PSQL[@]}" -U postgres -d postgres <<SQL
DROP DATABASE IF EXISTS "$DBNAME" WITH (FORCE);
DO \$\$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = '$DBUSER') THEN CREATE ROLE "$DBUSER" LOGIN PASSWORD '$DBPASS'; END IF;
END \$\$;
CREATE DATABASE "$DBNAME" OWNER "$DBUSER" ENCODING 'UTF8' TEMPLATE template0;
SQL
as_pg "${PSQL[@]}" -U postgres -d "$DBNAME" -c "CREATE EXTENSION IF NOT EXISTS orafce"
# schema.sql and seed.sql first, then each job's own procedures and seed rows in sql/*.sql, in name order.
FILES=(-f "$HERE/schema.sql" -f "$HERE/seed.sql")
for f in "$HERE"/sql/*.sql; do [ -f "$f" ] && FILES+=(-f "$f"); done
"${PSQL[@]}" -U "$DBUSER" -d "$DBNAME" "${FILES[@]}" >/dev/null

# The stored files (default folder Server beside the exe's folder) go with the reloaded database.
rm -rf "$(dirname "$(dirname "$EXE")")/Server"
cd "$(dirname "$EXE")"
# The program's server-side code that some requests run (Builder.DOPOSZIP) is WinForms code: without a
# display the server gets a virtual one. setsid makes the server its own process group, which stop.sh ends.
RUN=(); [ -z "${DISPLAY:-}" ] && command -v xvfb-run >/dev/null && RUN=(xvfb-run -a)
setsid nohup "${RUN[@]}" mono "$EXE" >"$STATE/appserver.log" 2>&1 </dev/null &
echo $! >"$STATE/appserver.pid"
for i in $(seq 1 120); do
  if (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then echo "AppServer: http://127.0.0.1:$PORT/API.ashx (pid $(cat "$STATE/appserver.pid"), db $DBNAME on $DBHOST:$DBPORT)"; exit 0; fi
  kill -0 "$(cat "$STATE/appserver.pid")" 2>/dev/null || break
  sleep 0.5
done
echo "start.sh: AppServer did not come up; see $STATE/appserver.log" >&2
cat "$STATE/appserver.log" >&2
exit 1
