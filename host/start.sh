#!/usr/bin/env bash
# Uruchamia zastępczy serwer SQL (127.0.0.1:14330), fastcgi-mono-server4 (127.0.0.1:9000)
# i nginx (http://127.0.0.1:8080/) ze świeżą bazą z stubs/SqlServer/seed.sql.
set -e
cd "$(dirname "$0")/.."
bash host/build.sh
mkdir -p .run
bash stubs/SqlServer/start.sh 14330 "$PWD/.run/kip.db" ePracownik:Haslo123! Administrator:Admin123! > .run/sqlserver.pid
LD_LIBRARY_PATH="$PWD/stubs/R2PApi" MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$PWD/src/" /socket=tcp:127.0.0.1:9000 > .run/fastcgi.log 2>&1 &
echo $! > .run/fastcgi.pid
nginx -p "$PWD/" -c host/nginx.conf
for i in $(seq 60); do
    curl -sf http://127.0.0.1:8080/Import/Ping > /dev/null && { echo "ePracownik: http://127.0.0.1:8080/"; exit 0; }
    sleep 2
done
echo "usługa nie odpowiada" >&2; exit 1
