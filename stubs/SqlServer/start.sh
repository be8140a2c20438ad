#!/bin/bash
# Stand-in for the HR system's SQL Server: builds it, makes a fresh database from seed.sql and starts it
# in the background on 127.0.0.1. Usage: start.sh [port] [db file] [user:password ...]; prints the pid.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
port="${1:-14330}"; db="${2:-$here/bin/kip.db}"; shift $(( $# > 2 ? 2 : $# )) || true
dotnet build --disable-build-servers "$here/SqlServer.csproj" -c Release -o "$here/bin/out" -nologo -v q >/dev/null
if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then echo "port $port is already in use" >&2; exit 1; fi
mkdir -p "$(dirname "$db")"
nohup dotnet "$here/bin/out/SqlServer.dll" "$port" "$db" "$here/seed.sql" "$@" >"$here/bin/server.log" 2>&1 &
pid=$!
echo "$pid" >"$here/bin/server.pid"
for i in $(seq 1 100); do
    if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then echo "$pid"; exit 0; fi
    kill -0 "$pid" 2>/dev/null || break
    sleep 0.2
done
echo "SqlServer stand-in did not start, see $here/bin/server.log" >&2
exit 1
