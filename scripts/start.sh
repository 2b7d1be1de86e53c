#!/usr/bin/env bash
# Starts the program on this machine: MariaDB (schema and seed on first start), the WeChat stand-in,
# fastcgi-mono-server4 serving src/ and nginx on http://127.0.0.1:8080. scripts/stop.sh stops them.
# Run scripts/build.sh first.
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$(pwd)
mkdir -p run/nginx src/logs
scripts/mariadb.sh start

WX_KEY=$(grep -o 'key="WxPayKey" value="[^"]*"' src/Web.config | sed 's/.*value="//; s/"$//')
mono stubs/WeChatStandIn/bin/WeChatStandIn.exe --port 9100 --key "$WX_KEY" > run/wechat.log 2>&1 &
echo $! > run/wechat.pid

MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid

nginx -p "$ROOT/" -c conf/nginx.conf > run/nginx.log 2>&1 &
echo $! > run/nginx.master.pid

# the first request compiles the pages and builds the EF model: wait for it
for i in $(seq 1 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' -m 120 -X POST -H 'Content-Type: application/json' -d '{}' \
        http://127.0.0.1:8080/api/BaseSet/GetBaseSetList || true)
    [ "$code" = "200" ] && break
    sleep 1
done
curl -s -m 120 -o /dev/null http://127.0.0.1:8080/admin/page/login.aspx || true
echo "site:        http://127.0.0.1:8080/admin/page/login.aspx (admin back office)"
echo "web api:     http://127.0.0.1:8080/api/{controller}/{action} (POST JSON)"
echo "api docs:    http://127.0.0.1:8080/swagger"
echo "wechat stand-in: http://127.0.0.1:9100"
