#!/bin/sh
# Installs what the page needs, builds it, and starts MariaDB, fastcgi-mono-server4 and nginx.
# The database, logs and pids live in .run/, which git ignores.
set -e
cd "$(dirname "$0")"
root=$(pwd)
run=$root/.run

# Runs the command until it succeeds, for two minutes at most.
wait_for() {
    tries=0
    until "$@" >/dev/null 2>&1; do
        tries=$((tries + 1))
        [ $tries -lt 120 ] || { echo "No answer from $1; see the logs in $run" >&2; exit 1; }
        sleep 1
    done
}

if ! command -v fastcgi-mono-server4 mcs nginx mariadbd curl >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-fastcgi-server4 nginx-light mariadb-server curl
fi

dotnet build lib -c Release

mkdir -p "$run"
if [ ! -d "$run/db" ]; then
    mysql_install_db --user=root --datadir="$run/db" --auth-root-authentication-method=normal >"$run/install-db.log"
    load_schema=1
fi
if ! mysqladmin --socket="$run/db/sock" ping >/dev/null 2>&1; then
    setsid mariadbd --user=root --datadir="$run/db" --socket="$run/db/sock" --port=3306 \
        --bind-address=127.0.0.1 >"$run/mariadb.log" 2>&1 &
    wait_for mysqladmin --socket="$run/db/sock" ping
fi
if [ -n "$load_schema" ]; then
    mysql --socket="$run/db/sock" <db/schema.sql
fi

# A new start serves the new build.
[ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null && sleep 1
setsid fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 >"$run/fastcgi.log" 2>&1 &
echo $! >"$run/fastcgi.pid"
[ -f "$run/nginx.pid" ] && nginx -p "$run" -c "$root/nginx.conf" -s stop 2>/dev/null && sleep 1
nginx -p "$run" -c "$root/nginx.conf"

url=http://127.0.0.1:8080/settingKDSTableZone.aspx
wait_for curl -sf -o /dev/null "$url"
echo "The page runs at $url"
