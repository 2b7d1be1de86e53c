#!/usr/bin/env bash
# Stops what scripts/start.sh started, by pid.
cd "$(dirname "$0")/.."
for f in run/nginx.master.pid run/fastcgi.pid run/wechat.pid; do
    [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null
    rm -f "$f"
done
scripts/mariadb.sh stop
exit 0
