#!/usr/bin/env bash
# Para o que start.sh subiu (o PostgreSQL continua).
run="$(cd "$(dirname "$0")" && pwd)/run"
[ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null
for p in mono smtp; do
    [ -f "$run/$p.pid" ] && kill "$(cat "$run/$p.pid")" 2>/dev/null
    rm -f "$run/$p.pid"
done
pkill -f "fastcgi-mono-server4.exe /applications=/:$(dirname "$run")/src" 2>/dev/null
# espera as portas ficarem livres
for i in $(seq 1 30); do
    (exec 3<>/dev/tcp/127.0.0.1/9000) 2>/dev/null || (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null || break
    sleep 1
done
exit 0
