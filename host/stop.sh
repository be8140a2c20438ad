#!/usr/bin/env bash
# Zatrzymuje to, co uruchomił host/start.sh, i czeka, aż się zakończy.
cd "$(dirname "$0")/.."
[ -f .run/nginx.pid ] && nginx -p "$PWD/" -c host/nginx.conf -s stop
for f in .run/*.pid; do
    [ -f "$f" ] || continue
    pid=$(cat "$f" 2>/dev/null); rm -f "$f"
    kill "$pid" 2>/dev/null
    for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
done
exit 0
