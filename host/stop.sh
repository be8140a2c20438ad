#!/usr/bin/env bash
# Zatrzymuje to, co uruchomił host/start.sh.
cd "$(dirname "$0")/.."
[ -f .run/nginx.pid ] && nginx -p "$PWD/" -c host/nginx.conf -s stop
for f in .run/*.pid; do
    [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null
    rm -f "$f"
done
exit 0
