#!/usr/bin/env bash
# Serves the web app at http://127.0.0.1:8090/_layouts/Belvovan/ (the sample farm's web application):
# builds xcAdmin and its stand-ins into src/bin, then starts fastcgi-mono-server4 and nginx on 127.0.0.1.
# "serve.sh stop" stops both. Needs: apt-get install -y nginx-light mono-fastcgi-server4
set -euo pipefail
HERE="$(cd "$(dirname "$0")" && pwd)"
APP="$HERE/src"
SITE="${TMPDIR:-/tmp}/belvovan-site"
PORT="${PORT:-8090}"
FCGI_PORT="${FCGI_PORT:-9090}"
# The product builds its links as /_layouts/belvovan/ (lower case, under any web's path, as SharePoint
# serves _layouts): the app runs there and nginx sends every such path to it, in any case.
VPATH=/_layouts/belvovan

stop() {
	[ -f "$SITE/nginx.pid" ] && kill "$(cat "$SITE/nginx.pid")" 2>/dev/null || true
	[ -f "$SITE/fastcgi.pid" ] && kill "$(cat "$SITE/fastcgi.pid")" 2>/dev/null || true
	rm -f "$SITE/nginx.pid" "$SITE/fastcgi.pid"
}
if [ "${1:-}" = "stop" ]; then stop; exit 0; fi
stop

dotnet build "$HERE/xcAdmin.csproj" -nologo -v q -o "$SITE/build"
mkdir -p "$APP/bin" "$SITE/_layouts" "$SITE/logs"
cp -r "$SITE/build/." "$APP/bin/"
ln -sfn "$APP" "$SITE/_layouts/belvovan"

cat > "$SITE/nginx.conf" <<EOF
pid $SITE/nginx.pid;
error_log $SITE/logs/nginx-error.log;
events {}
http {
	access_log $SITE/logs/nginx-access.log;
	server {
		listen 127.0.0.1:$PORT;
		root $SITE;
		rewrite "(?i)^.*/_layouts/belvovan/(.*)$" $VPATH/\$1 break;
		location / {
			fastcgi_pass 127.0.0.1:$FCGI_PORT;
			# Copying or moving a site collection takes minutes; the action service's callers wait up to hours.
			fastcgi_read_timeout 3600s;
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param REQUEST_URI \$uri\$is_args\$args;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
		}
	}
}
EOF

cd "$APP"
MONO_IOMAP=all nohup fastcgi-mono-server4 "/applications=$VPATH:$APP/" "/socket=tcp:127.0.0.1:$FCGI_PORT" \
	> "$SITE/logs/fastcgi.log" 2>&1 &
echo $! > "$SITE/fastcgi.pid"
nginx -c "$SITE/nginx.conf" -p "$SITE"
echo "http://127.0.0.1:$PORT/_layouts/Belvovan/"
