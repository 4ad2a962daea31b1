#!/usr/bin/env bash
# Outside stand-ins for a user of the program: stop. Ends the OutsideHost process whose PID start.sh wrote.
set -uo pipefail
STATE="${OUTSIDE_STATE:-/tmp/outside}"
if [ -f "$STATE/outside.pid" ]; then
  pid="$(cat "$STATE/outside.pid")"
  kill "$pid" 2>/dev/null && for i in $(seq 1 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
  kill -0 "$pid" 2>/dev/null && kill -9 "$pid"
  rm -f "$STATE/outside.pid"
fi
exit 0
