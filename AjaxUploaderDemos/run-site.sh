#!/usr/bin/env bash
# Serves the demo site on http://127.0.0.1:${PORT:-8080}/ with fastcgi-mono-server4
# (on 127.0.0.1:${FASTCGI_PORT:-9000}) behind nginx.
# Usage: run-site.sh start   builds if needed, starts both and waits until the site answers
#        run-site.sh stop    stops both
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
site=$here/src
run=$here/.run
port=${PORT:-8080}
fastcgi_port=${FASTCGI_PORT:-9000}

stop() {
    if [ -f "$run/nginx.pid" ]; then
        nginx -p "$run/" -c "$run/nginx.conf" -s quit 2>/dev/null || true
    fi
    if [ -f "$run/fastcgi.pid" ]; then
        kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
        rm -f "$run/fastcgi.pid"
    fi
}

case "${1:-}" in
start)
    stop
    dotnet build "$site/AjaxUploaderDemos.csproj" -nologo -v quiet
    mkdir -p "$run"
    sed -e "s|@PORT@|$port|" -e "s|@FASTCGI_PORT@|$fastcgi_port|" -e "s|@ROOT@|$site|" "$here/nginx.conf" > "$run/nginx.conf"
    nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:"$fastcgi_port" > "$run/fastcgi.log" 2>&1 &
    echo $! > "$run/fastcgi.pid"
    nginx -p "$run/" -c "$run/nginx.conf"
    for _ in $(seq 60); do
        if curl -sf -o /dev/null "http://127.0.0.1:$port/Default.aspx"; then
            echo "Serving http://127.0.0.1:$port/Default.aspx"
            exit 0
        fi
        sleep 1
    done
    echo "The site did not answer; see $run/fastcgi.log and $run/error.log" >&2
    exit 1
    ;;
stop)
    stop
    ;;
*)
    echo "usage: $0 start|stop" >&2
    exit 2
    ;;
esac
