#!/usr/bin/env bash
# Outside stand-ins for a user of the program: start. Starts `mono OutsideHost.exe` in the background (ports in its
# config; the tests start their own on other ports), waits until it is ready, then points company 000001 of the
# stand-in server at them (settings.sql; start stubs/AppServer/start.sh first, as that reloads the database).
# Builds nothing. Runtime files go to $OUTSIDE_STATE (default /tmp/outside): outside.log, outside.pid, yz.key.
set -euo pipefail
HERE="$(cd "$(dirname "$0")" && pwd)"
STATE="${OUTSIDE_STATE:-/tmp/outside}"
EXE=""; SRVCFG=""
for c in Release Debug; do [ -z "$EXE" ] && [ -f "$HERE/bin/$c/net48/OutsideHost.exe" ] && EXE="$HERE/bin/$c/net48/OutsideHost.exe"; done
for c in Release Debug; do [ -z "$SRVCFG" ] && [ -f "$HERE/../AppServer/bin/$c/net48/AppServer.exe.config" ] && SRVCFG="$HERE/../AppServer/bin/$c/net48/AppServer.exe.config"; done
[ -n "$EXE" ] || { echo "start.sh: OutsideHost.exe not built" >&2; exit 1; }

mkdir -p "$STATE"
"$HERE/stop.sh"
cd "$STATE"
nohup mono "$EXE" >"$STATE/outside.log" 2>&1 </dev/null &
echo $! >"$STATE/outside.pid"
for i in $(seq 1 60); do
  grep -qx ready "$STATE/outside.log" && break
  kill -0 "$(cat "$STATE/outside.pid")" 2>/dev/null || { echo "start.sh: OutsideHost did not come up" >&2; cat "$STATE/outside.log" >&2; exit 1; }
  sleep 0.5
done
grep -qx ready "$STATE/outside.log" || { echo "start.sh: OutsideHost did not come up" >&2; exit 1; }
cat "$STATE/outside.log"

# The stand-in server's database, from its Conn setting (as stubs/AppServer/start.sh reads it).
IFS=, read -r DBHOST DBPORT DBNAME DBUSER DBPASS <<<"$(sed -n 's/.*<add key="Conn" value="\([^"]*\)".*/\1/p' "${SRVCFG:-$HERE/../AppServer/App.config}" | head -1)"
VARS=()
while IFS= read -r l; do VARS+=(-v "$l"); done < <(grep -E '^[a-z0-9]+=' "$STATE/outside.log")
PGOPTIONS="-c client_min_messages=warning" psql -X -q -v ON_ERROR_STOP=1 -h "$DBHOST" -p "$DBPORT" \
  -U "$DBUSER" -d "$DBNAME" "${VARS[@]}" -f "$HERE/settings.sql" \
  || { echo "start.sh: the stand-in server's database did not take the settings; start stubs/AppServer/start.sh, then this again" >&2; exit 1; }
echo "OutsideHost: pid $(cat "$STATE/outside.pid"); the stand-in server's company 000001 points at it"
