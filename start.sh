#!/usr/bin/env bash
# Starts the site as its users run it: the SQL Server stand-in, fastcgi-mono-server4 and nginx on
# 127.0.0.1, then prints the sign-in address; Ctrl-C stops all three.
# Settings (environment): WEB_PORT (8080), SQL_PORT (14330), FCGI_PORT (9000),
# RUN_DIR (.run: database, upload folders, logs), SITE (src: the site folder).
set -e
root=$(cd "$(dirname "$0")" && pwd)
WEB_PORT=${WEB_PORT:-8080}; SQL_PORT=${SQL_PORT:-14330}; FCGI_PORT=${FCGI_PORT:-9000}
RUN_DIR=$(mkdir -p "${RUN_DIR:-$root/.run}" && cd "${RUN_DIR:-$root/.run}" && pwd)
SITE=$(cd "${SITE:-$root/src}" && pwd)
export MONO_IOMAP=all

[ -f "$SITE/bin/BackOffice.dll" ] && [ -f "$root/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" ] || dotnet build "$root/BackOffice.slnx" -v q

mkdir -p "$RUN_DIR/sqlfiles" "$RUN_DIR/nginx" "$SITE/Uploads"
cat > "$SITE/local.config" <<CONF
<appSettings>
  <add key="DBConnectionDefault" value="Data Source=127.0.0.1,$SQL_PORT;Initial Catalog=backoffice;User ID=sa;Password=sa" />
  <add key="SaveCSV" value="~/Uploads/" />
  <add key="SaveCSVsql" value="$RUN_DIR/sqlfiles/" />
</appSettings>
CONF
cat > "$RUN_DIR/nginx/nginx.conf" <<CONF
daemon off; pid $RUN_DIR/nginx/nginx.pid; error_log $RUN_DIR/nginx/error.log;
events {}
http {
  access_log off; client_max_body_size 20m; client_body_temp_path $RUN_DIR/nginx/body;
  fastcgi_temp_path $RUN_DIR/nginx/fastcgi; proxy_temp_path $RUN_DIR/nginx/proxy;
  uwsgi_temp_path $RUN_DIR/nginx/uwsgi; scgi_temp_path $RUN_DIR/nginx/scgi;
  server {
    listen 127.0.0.1:$WEB_PORT; root $SITE; index Default.aspx;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT; include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF

pids=()
stop() { kill "${pids[@]}" 2>/dev/null; wait 2>/dev/null; exit 0; }
trap stop INT TERM EXIT
dotnet "$root/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" --port "$SQL_PORT" --db "$RUN_DIR/backoffice.sqlite" \
  --schema "$root/db/schema.sql" --procedures "$root/stubs/SqlServer/procedures" > "$RUN_DIR/sqlserver.log" 2>&1 & pids+=($!)
fastcgi-mono-server4 --applications=/:"$SITE" --socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN_DIR/fastcgi.log" 2>&1 & pids+=($!)
nginx -c "$RUN_DIR/nginx/nginx.conf" -p "$RUN_DIR/nginx" > "$RUN_DIR/nginx.log" 2>&1 & pids+=($!)
echo "Sign in at http://127.0.0.1:$WEB_PORT/Default.aspx"
wait
