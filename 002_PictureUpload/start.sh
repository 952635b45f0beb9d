#!/bin/bash
# Serves the site on http://127.0.0.1:${PORT:-8080}/ through fastcgi-mono-server4 behind nginx,
# with the order service stand-in at http://localhost:62419/Service.svc. Creates the database
# from App_Data/schema.sql when it is missing. Build first: dotnet build PictureUpload.sln
set -e
here=$(cd "$(dirname "$0")" && pwd)
site=$here/src
port=${PORT:-8080}
fastcgi_port=${FASTCGI_PORT:-9081}
run=${RUN_DIR:-/tmp/pictureupload-$port}
mkdir -p "$run" "$site/log"
[ -f "$site/App_Data/PictureUpload.db" ] || sqlite3 "$site/App_Data/PictureUpload.db" < "$site/App_Data/schema.sql"
cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$port;
        root $site;
        index LoginPage.aspx;
        location / {
            fastcgi_index LoginPage.aspx;
            fastcgi_pass 127.0.0.1:$fastcgi_port;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
export MONO_IOMAP=all
trap 'kill $(jobs -p) 2>/dev/null; exit' EXIT INT TERM
stub=$here/../stubs/OrderService
mono "$stub/bin/Debug/net48/OrderService.exe" "$stub/orders.json" &
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fastcgi_port &
nginx -c "$run/nginx.conf" -g 'daemon off;' &
echo "Site at http://127.0.0.1:$port/LoginPage.aspx"
wait
