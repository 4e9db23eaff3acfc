#!/usr/bin/env bash
# Installs what is missing, starts MariaDB, the FastCGI server and nginx, and prints the page's address.
# "./run.sh restart" stops the FastCGI server first, so that it reads src/web.config again.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
cd "$root"

packages="mono-devel libmono-system-web-extensions4.0-cil mono-fastcgi-server4 nginx-light mariadb-server"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $packages
fi

if ! mysqladmin ping >/dev/null 2>&1; then
    service mariadb start
fi
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS delivery_settings CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'delivery'@'%' IDENTIFIED BY 'delivery';
GRANT ALL ON delivery_settings.* TO 'delivery'@'%';
SQL
mariadb delivery_settings < db/schema.sql

dotnet build lib/SiteLibrary.csproj -c Release --nologo -v q

mkdir -p run
fastcgi="fastcgi-mono-server4.exe.*$root/src"
if [ "${1:-}" = restart ]; then
    pkill -f "$fastcgi" || true
    while pgrep -f "$fastcgi" >/dev/null; do sleep 0.5; done
fi
if ! pgrep -f "$fastcgi" >/dev/null; then
    setsid nohup fastcgi-mono-server4 --applications=/:"$root/src" --socket=tcp:127.0.0.1:9089 > run/fastcgi.log 2>&1 < /dev/null &
fi
if ! { [ -f run/nginx.pid ] && kill -0 "$(cat run/nginx.pid)" 2>/dev/null; }; then
    nginx -p "$root/" -c nginx.conf
fi

url=http://127.0.0.1:8089/settingDeliveryAddress.aspx
for i in $(seq 1 60); do
    curl -sf -o /dev/null "$url" && break
    sleep 1
done
echo "$url"
