#!/usr/bin/env bash
# Compila e sobe o site em http://127.0.0.1:8080/ : PostgreSQL, servidor SMTP (aiosmtpd), fastcgi-mono-server4 e nginx.
set -e
raiz=$(cd "$(dirname "$0")" && pwd)
run="$raiz/run"
mkdir -p "$run/tmp" "$run/mail/tmp" "$run/mail/new" "$run/mail/cur"

dotnet build "$raiz/src/Web.csproj" -nologo -v q

pg_ctlcluster 15 main start 2>/dev/null || true
until pg_isready -h 127.0.0.1 -q; do sleep 1; done
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='site'\"" | grep -q 1 ||
    su postgres -c "psql -c \"CREATE ROLE site LOGIN PASSWORD 'site'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='site'\"" | grep -q 1 ||
    su postgres -c "createdb -O site site"

"$raiz/stop.sh" 2>/dev/null || true

setsid /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$run/mail" \
    > "$run/smtp.log" 2>&1 < /dev/null & echo $! > "$run/smtp.pid"

TMPDIR="$run/tmp" setsid fastcgi-mono-server4 /applications=/:"$raiz/src" /socket=tcp:127.0.0.1:9000 \
    > "$run/mono.log" 2>&1 < /dev/null & echo $! > "$run/mono.pid"

sed -e "s#__SRC__#$raiz/src#g" -e "s#__RUN__#$run#g" "$raiz/nginx.conf" > "$run/nginx.conf"
nginx -c "$run/nginx.conf"

# a primeira requisição compila as views e monta o modelo do EF
for i in $(seq 1 120); do
    [ "$(curl -s -o /dev/null -m 60 -w '%{http_code}' http://127.0.0.1:8080/CMS)" = 200 ] && break
    sleep 1
done
echo "site em http://127.0.0.1:8080/"
