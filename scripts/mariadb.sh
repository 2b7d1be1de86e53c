#!/usr/bin/env bash
# MariaDB for the SQL Server stand-in (stubs/SqlServerStandIn), names compared without case as SQL Server does:
# a private server on 127.0.0.1:3306 with its data, socket, pid and log under <repo>/.data/mariadb.
#   scripts/mariadb.sh start   install the data folder on first use, start the server, create database
#                              syvitia (utf8mb4) and user syvitia/syvitia; on a fresh database load
#                              src/App_Data/schema.sql, then src/App_Data/seed.sql if present, through the
#                              stand-in's loader (build it first:
#                              dotnet build stubs/SqlServerStandIn/DbLoad/DbLoad.csproj)
#   scripts/mariadb.sh stop    stop that server by its pid
set -euo pipefail

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
DIR="${MARIADB_DIR:-$ROOT/.data/mariadb}"
DATA="$DIR/data"
SOCK="$DIR/mysqld.sock"
PIDFILE="$DIR/mysqld.pid"
PORT=3306
DB=syvitia
LOADER="$ROOT/stubs/SqlServerStandIn/DbLoad/bin/DbLoad.exe"
CONN="Server=127.0.0.1;Port=$PORT;Database=$DB;User ID=syvitia;Password=syvitia;CharacterSet=utf8mb4;AutoEnlist=false"

client() { mariadb --no-defaults --protocol=socket --socket="$SOCK" -uroot "$@"; }

running() { [ -f "$PIDFILE" ] && kill -0 "$(cat "$PIDFILE")" 2>/dev/null; }

start() {
    mkdir -p "$DIR"
    if running; then
        echo "mariadb: already running (pid $(cat "$PIDFILE"))"
    else
        if [ ! -d "$DATA/mysql" ]; then
            echo "mariadb: installing data folder in $DATA"
            mariadb-install-db --no-defaults --user=root --datadir="$DATA" \
                --auth-root-authentication-method=normal --lower-case-table-names=1 >"$DIR/install.log" 2>&1 \
                || { cat "$DIR/install.log" >&2; exit 1; }
        fi
        mariadbd --no-defaults --user=root --datadir="$DATA" --socket="$SOCK" --pid-file="$PIDFILE" \
            --bind-address=127.0.0.1 --port=$PORT --skip-name-resolve --log-error="$DIR/err.log" \
            --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci --lower-case-table-names=1 \
            >/dev/null 2>&1 &
        local pid=$!
        for _ in $(seq 1 60); do
            if mariadb-admin --no-defaults --socket="$SOCK" -uroot ping >/dev/null 2>&1; then break; fi
            if ! kill -0 "$pid" 2>/dev/null; then
                echo "mariadb: server exited; see $DIR/err.log" >&2
                tail -n 20 "$DIR/err.log" >&2 || true
                exit 1
            fi
            sleep 0.5
        done
        mariadb-admin --no-defaults --socket="$SOCK" -uroot ping >/dev/null
        echo "mariadb: running on 127.0.0.1:$PORT (pid $(cat "$PIDFILE"))"
    fi

    local fresh
    fresh=$(client -N -e "SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME='$DB'")
    client -e "CREATE DATABASE IF NOT EXISTS \`$DB\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
        CREATE USER IF NOT EXISTS 'syvitia'@'%' IDENTIFIED BY 'syvitia';
        CREATE USER IF NOT EXISTS 'syvitia'@'localhost' IDENTIFIED BY 'syvitia';
        GRANT ALL PRIVILEGES ON \`$DB\`.* TO 'syvitia'@'%';
        GRANT ALL PRIVILEGES ON \`$DB\`.* TO 'syvitia'@'localhost';
        FLUSH PRIVILEGES;"

    if [ "$fresh" = "0" ]; then
        local files=()
        [ -f "$ROOT/src/App_Data/schema.sql" ] && files+=("$ROOT/src/App_Data/schema.sql")
        [ -f "$ROOT/src/App_Data/seed.sql" ] && files+=("$ROOT/src/App_Data/seed.sql")
        if [ ${#files[@]} -gt 0 ]; then
            if [ ! -f "$LOADER" ]; then
                echo "mariadb: $LOADER missing; build it: dotnet build stubs/SqlServerStandIn/DbLoad/DbLoad.csproj" >&2
                client -e "DROP DATABASE \`$DB\`"
                exit 1
            fi
            if ! mono "$LOADER" "$CONN" "${files[@]}"; then
                # leave no half-loaded database behind: the next start loads it again
                client -e "DROP DATABASE \`$DB\`"
                exit 1
            fi
        fi
    fi
}

stop() {
    if running; then
        local pid
        pid=$(cat "$PIDFILE")
        kill "$pid"
        for _ in $(seq 1 60); do
            kill -0 "$pid" 2>/dev/null || break
            sleep 0.5
        done
        echo "mariadb: stopped"
    else
        echo "mariadb: not running"
    fi
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
