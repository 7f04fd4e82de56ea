#!/usr/bin/env bash
# Host start (IIS replacement, see README "Start"): builds Enterprise.sln, then starts the database
# (own PostgreSQL cluster in .pg/), s3rver, fastcgi-mono-server4 + nginx serving every app under root/ on
# ports 80, 8080 and 8081, and the monitor service. Running it again leaves running parts alone.
# scripts/stop.sh stops everything. DB_PORT (5433) and FASTCGI_PORT (9000) may be set.
set -euo pipefail
cd "$(dirname "$0")/.."
REPO=$(pwd)
RUN=$REPO/run
PG=$REPO/.pg
DB_PORT=${DB_PORT:-5433}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
export MONO_IOMAP=all

# Schema files applied, in order, when database "user" is new.
SCHEMA="001_user/user.sql stubs/SqlServerCe/sqlserver-compat.sql 001_user/admin.sql"
# Applications as 015 lays them out (SetupAspNet.cs): folder under root/, port, virtual path.
APPS="portal:80:/portal namespace:80:/namespace UploadDownloadProxy:80:/storage
rest:8080:/rest localstor:8080:/localstor gladstor:8080:/gladstor googlestor:8080:/googlestor
glads3clone:8080:/glads3clone gladazure:8080:/gladazure gladhp:8080:/gladhp gladopens:8080:/gladopens
gladatmos2:8080:/gladatmos2 gladbrasavex:8080:/gladbrasavex gladfilesvr:8080:/gladfilesvr quota:8081:/quota"
# The reseller service (reseller/, the project's own code): served here, not laid out by 015's setup.
APPS="$APPS reseller:8080:/reseller"

alive() { [ -s "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }
wait_for() {
    local what=$1; shift
    for _ in $(seq 240); do "$@" >/dev/null 2>&1 && return 0; sleep 0.5; done
    echo "start.sh: $what did not come up" >&2
    return 1
}

dotnet build Enterprise.sln
mkdir -p "$RUN"

# PostgreSQL, run as user postgres, which must be able to reach .pg/.
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
mkdir -p "$PG"
chown postgres "$PG"
d=$PG
while [ "$d" != / ]; do chmod o+x "$d"; d=$(dirname "$d"); done
[ -f "$PG/data/PG_VERSION" ] || runuser -u postgres -- "$PGBIN/initdb" -D "$PG/data" -A trust -U postgres >"$PG/initdb.log"
runuser -u postgres -- "$PGBIN/pg_ctl" -D "$PG/data" status >/dev/null ||
    runuser -u postgres -- "$PGBIN/pg_ctl" -D "$PG/data" -l "$PG/server.log" -w \
        -o "-h 127.0.0.1 -p $DB_PORT -k $PG" start >/dev/null
wait_for PostgreSQL pg_isready -h 127.0.0.1 -p "$DB_PORT"
psql_user() { psql -h 127.0.0.1 -p "$DB_PORT" -U postgres -v ON_ERROR_STOP=1 -q "$@"; }
if [ -z "$(psql_user -tAc "SELECT 1 FROM pg_database WHERE datname = 'user'")" ]; then
    psql_user -c 'CREATE DATABASE "user"'
    for f in $SCHEMA; do
        if [ -f "$f" ]; then psql_user -d user -f "$f"; fi
    done
fi

# s3rver (stand-in for Amazon S3 and S3-compatible storage): 127.0.0.1:4568, key and secret S3RVER,
# data in run/s3rver; --configure-bucket makes each bucket the apps' default accounts use (gladstor;
# googlestor's GCSBucket and GCSBucket2; glads3clone).
[ -d stubs/s3rver/node_modules ] || npm ci --prefix stubs/s3rver
if ! alive "$RUN/s3rver.pid"; then
    mkdir -p "$RUN/s3rver"
    NODE_OPTIONS=--openssl-legacy-provider nohup stubs/s3rver/node_modules/.bin/s3rver -d "$RUN/s3rver" -a 127.0.0.1 -p 4568 \
        --allow-mismatched-signatures --no-vhost-buckets --configure-bucket gladstor \
        --configure-bucket googlestor --configure-bucket googlestor2 --configure-bucket glads3clone </dev/null >>"$RUN/s3rver.out" 2>&1 &
    echo $! >"$RUN/s3rver.pid"
fi
wait_for s3rver curl -s -o /dev/null http://127.0.0.1:4568/

# maildev (stand-in for the SMTP server that SMTPServer in root/branding.config names): SMTP on
# 127.0.0.1:25, HTTP API on 127.0.0.1:1080, mail kept in run/maildev/mail. 009's Utils sends with
# STARTTLS, so it presents a certificate for localhost made here and trusted by this machine (system
# store, and Mono's through cert-sync). Mono 6.8's SmtpClient asks for TLS 1.0 only: node allows it.
[ -d stubs/maildev/node_modules ] || npm ci --prefix stubs/maildev
TLS=$RUN/maildev/tls
mkdir -p "$TLS" "$RUN/maildev/mail"
CHECKOUT=$(pwd | md5sum | cut -c1-8)
[ -s "$TLS/localhost.crt" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/O=enterprise-$CHECKOUT/CN=localhost" \
    -addext subjectAltName=DNS:localhost -keyout "$TLS/localhost.key" -out "$TLS/localhost.crt" 2>/dev/null
# One trusted file and subject per checkout, so that checkouts started side by side do not untrust each
# other's (Mono's store names a certificate by its subject).
TRUSTED=/usr/local/share/ca-certificates/enterprise-smtp-localhost-$CHECKOUT.crt
if ! cmp -s "$TLS/localhost.crt" "$TRUSTED"; then
    cp "$TLS/localhost.crt" "$TRUSTED"
    update-ca-certificates >/dev/null 2>&1
    cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null
fi
if ! alive "$RUN/maildev.pid"; then
    nohup node --tls-min-v1.0 --tls-cipher-list=DEFAULT@SECLEVEL=0 stubs/maildev/node_modules/maildev/dist/bin/maildev.js \
        --ip 127.0.0.1 -s 25 --web-ip 127.0.0.1 -w 1080 \
        --incoming-cert "$TLS/localhost.crt" --incoming-key "$TLS/localhost.key" \
        --mail-directory "$RUN/maildev/mail" </dev/null >>"$RUN/maildev.out" 2>&1 &
    echo $! >"$RUN/maildev.pid"
fi
wait_for maildev curl -sf -o /dev/null http://127.0.0.1:1080/api/healthz

# fastcgi-mono-server4: one process for every app that has a web.config.
applications=""
declare -A vpaths=([80]="" [8080]="" [8081]="")
for app in $APPS; do
    IFS=: read -r folder port vpath <<<"$app"
    [ -f "root/$folder/web.config" ] || continue
    applications+="${applications:+,}*:$port:$vpath:$REPO/root/$folder"
    vpaths[$port]+="${vpaths[$port]:+|}${vpath#/}"
done
if alive "$RUN/fastcgi.pid" && [ "$(cat "$RUN/fastcgi.apps" 2>/dev/null)" != "$applications" ]; then
    kill "$(cat "$RUN/fastcgi.pid")"   # the app list changed: start it anew
    while kill -0 "$(cat "$RUN/fastcgi.pid")" 2>/dev/null; do sleep 0.5; done
fi
if ! alive "$RUN/fastcgi.pid"; then
    echo "$applications" >"$RUN/fastcgi.apps"
    # Each app domain watches its files through inotify, one instance per watcher: with every app
    # started, that passes the kernel's default limit of 128 per user and the last apps fail to
    # start. The host is restarted on a change anyway, so Mono's watcher is off.
    MONO_MANAGED_WATCHER=disabled nohup fastcgi-mono-server4 "/applications=$applications" "/socket=tcp:127.0.0.1:$FASTCGI_PORT" \
        "/logfile=$RUN/fastcgi.log" /loglevels=Standard </dev/null >>"$RUN/fastcgi.out" 2>&1 &
    echo $! >"$RUN/fastcgi.pid"
fi
wait_for fastcgi-mono-server4 bash -c "echo >/dev/tcp/127.0.0.1/$FASTCGI_PORT"

# nginx, from host/nginx.conf with this checkout's paths.
sed -e "s#@RUN@#$RUN#g" -e "s#@ROOT@#$REPO/root#g" -e "s#@HOST@#$REPO/host#g" \
    -e "s#@FASTCGI_PORT@#$FASTCGI_PORT#g" -e "s#@APPS80@#${vpaths[80]:-none}#" \
    -e "s#@APPS8080@#${vpaths[8080]:-none}#" -e "s#@APPS8081@#${vpaths[8081]:-none}#" \
    host/nginx.conf >"$RUN/nginx.conf"
if alive "$RUN/nginx.pid"; then
    nginx -e "$RUN/nginx-error.log" -c "$RUN/nginx.conf" -s reload
else
    nginx -e "$RUN/nginx-error.log" -c "$RUN/nginx.conf"
fi
for port in 80 8080 8081; do wait_for "nginx on $port" curl -s -o /dev/null "http://127.0.0.1:$port/"; done

# Brasavex stand-in (stubs/Brasavex) for 003 gladbrasavex: serves the shared account that
# root/gladbrasavex/web.config names (Brasavex* keys) at its BrasavexAccessPoint, files in run/brasavex.
brasavex_setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" root/gladbrasavex/web.config; }
BRASAVEX_PORT=$(brasavex_setting BrasavexAccessPoint | sed 's#.*:##')
if ! alive "$RUN/brasavex.pid"; then
    nohup mono stubs/Brasavex/bin/Debug/Brasavex.exe "$RUN/brasavex" "$BRASAVEX_PORT" \
        "$(brasavex_setting BrasavexAppKey):$(brasavex_setting BrasavexAppName):$(brasavex_setting BrasavexUserName):$(brasavex_setting BrasavexSecret)" \
        </dev/null >>"$RUN/brasavex.out" 2>&1 &
    echo $! >"$RUN/brasavex.pid"
fi
wait_for "Brasavex stand-in" curl -s -o /dev/null "http://127.0.0.1:$BRASAVEX_PORT/ws/"

# azurite (stand-in for Azure Blob storage, blob service only) for 010 gladazure: 127.0.0.1:10000 with
# the well-known devstoreaccount1 account, data in run/azurite; makes the container of the default
# account that root/gladazure/web.config names (Azure* keys).
azure_setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" root/gladazure/web.config; }
[ -d stubs/azurite/node_modules ] || npm ci --prefix stubs/azurite
if ! alive "$RUN/azurite.pid"; then
    mkdir -p "$RUN/azurite"
    nohup stubs/azurite/node_modules/.bin/azurite-blob --disableTelemetry --blobHost 127.0.0.1 --blobPort 10000 \
        -l "$RUN/azurite" </dev/null >>"$RUN/azurite.out" 2>&1 &
    echo $! >"$RUN/azurite.pid"
fi
wait_for azurite curl -s -o /dev/null http://127.0.0.1:10000/
node stubs/azurite/container.js "$(azure_setting AzureBlobServiceURL)" "$(azure_setting AzureAccessKey)" \
    "$(azure_setting AzureSecret)" "$(azure_setting AzureBucket)"

# Atmos stand-in (stubs/Atmos) for 006 gladatmos2: serves the shared subtenant/uid and secret that
# root/gladatmos2/web.config names (Atmos2* keys) at its Atmos2AccessPoint, objects in run/atmos.
atmos_setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" root/gladatmos2/web.config; }
ATMOS_PORT=$(atmos_setting Atmos2AccessPoint | sed 's#.*:##')
if ! alive "$RUN/atmos.pid"; then
    nohup mono stubs/Atmos/bin/Debug/Atmos.exe "$RUN/atmos" "$ATMOS_PORT" \
        "$(atmos_setting Atmos2Subtenant)/$(atmos_setting Atmos2UserID)" "$(atmos_setting Atmos2Secret)" \
        </dev/null >>"$RUN/atmos.out" 2>&1 &
    echo $! >"$RUN/atmos.pid"
fi
wait_for "Atmos stand-in" curl -s -o /dev/null "http://127.0.0.1:$ATMOS_PORT/rest/"
# Swift stand-in (stubs/Swift) for 007 gladopens (v1 auth) and 011 gladhp (Keystone v2 auth): serves the
# shared accounts of root/gladopens/web.config (AccessKey, Secret, Bucket) and root/gladhp/web.config
# (HPCAccessKey tenant, HPCUsername, HPCSecret, HPCBucket, region HPCRegion) on 127.0.0.1 at the port of
# HPCloud_AuthUrl, files in run/swift.
swift_setting() { sed -n "s/.*key=\"$2\" value=\"\([^\"]*\)\".*/\1/p" "root/$1/web.config"; }
SWIFT_PORT=$(swift_setting gladhp HPCloud_AuthUrl | sed 's#.*:\([0-9]*\)/.*#\1#')
if ! alive "$RUN/swift.pid"; then
    nohup mono stubs/Swift/bin/Debug/Swift.exe "$RUN/swift" "$SWIFT_PORT" "$(swift_setting gladhp HPCRegion)" \
        "$(swift_setting gladopens AccessKey):$(swift_setting gladopens AccessKey):$(swift_setting gladopens Secret):$(swift_setting gladopens Bucket)" \
        "$(swift_setting gladhp HPCAccessKey):$(swift_setting gladhp HPCUsername):$(swift_setting gladhp HPCSecret):$(swift_setting gladhp HPCBucket)" \
        </dev/null >>"$RUN/swift.out" 2>&1 &
    echo $! >"$RUN/swift.pid"
fi
wait_for "Swift stand-in" curl -s -o /dev/null "http://127.0.0.1:$SWIFT_PORT/auth/v1.0"

# slapd (Debian, real LDAP; stand-in for Active Directory) for the portal's directory pages (GladLDAP,
# LDAPCfgPage, LDAPUser): 127.0.0.1:3890, config stubs/ldap/slapd.conf, data in run/slapd, loaded from
# stubs/ldap/tree.ldif when new (bind cn=admin,dc=example,dc=org / secret).
SLAPD=$RUN/slapd
if ! alive "$SLAPD/slapd.pid"; then
    mkdir -p "$SLAPD/data"
    sed -e "s#@RUN@#$SLAPD#g" -e "s#@STUBS@#$REPO/stubs/ldap#g" stubs/ldap/slapd.conf >"$SLAPD/slapd.conf"
    [ -f "$SLAPD/data/data.mdb" ] || slapadd -f "$SLAPD/slapd.conf" -l stubs/ldap/tree.ldif
    slapd -f "$SLAPD/slapd.conf" -h ldap://127.0.0.1:3890/
fi
wait_for slapd bash -c "echo >/dev/tcp/127.0.0.1/3890"

# The monitor service (012); a lock left by a killed run would make mono-service exit silently.
LOCK=$RUN/torletor.lock
alive "$LOCK" || rm -f "$LOCK"
MONITOR=$REPO/012_TorleTor/bin/Debug
[ -f "$LOCK" ] || mono-service "-l:$LOCK" "-d:$MONITOR" "$MONITOR/TorleTor.exe" </dev/null >>"$RUN/torletor.out" 2>&1
wait_for "monitor service" alive "$LOCK"
# The localstor app opens the relay port for Cloud Proxy hosts (018, RelayServer) when it starts: start it.
wait_for "localstor app" curl -sf -o /dev/null http://127.0.0.1:8080/localstor/n.svc/helloworld
echo "started: database 127.0.0.1:$DB_PORT, s3rver 127.0.0.1:4568, maildev 127.0.0.1:25/1080, apps ${applications:-none}, monitor"
