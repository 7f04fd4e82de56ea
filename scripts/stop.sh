#!/usr/bin/env bash
# Stops what scripts/start.sh started: the monitor service, nginx, fastcgi-mono-server4, s3rver, maildev, PostgreSQL.
# Running it again, or with nothing started, does no harm.
set -euo pipefail
cd "$(dirname "$0")/.."
REPO=$(pwd)
RUN=$REPO/run
PG=$REPO/.pg

# Sends TERM to the process named in a pid file and waits for it to end.
stop_pid() {
    local pid
    [ -s "$1" ] && pid=$(cat "$1") && kill "$pid" 2>/dev/null || { rm -f "$1"; return 0; }
    for _ in $(seq 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
    kill -9 "$pid" 2>/dev/null || true
    rm -f "$1"
}

# mono-service calls OnStop on TERM; the monitor thread then keeps the process up, so it is killed after.
stop_pid "$RUN/torletor.lock"
stop_pid "$RUN/nginx.pid"
# Brasavex stand-in (started by scripts/start.sh from stubs/Brasavex)
stop_pid "$RUN/brasavex.pid"
# Atmos stand-in (started by scripts/start.sh from stubs/Atmos)
stop_pid "$RUN/atmos.pid"
# Swift stand-in (started by scripts/start.sh from stubs/Swift)
stop_pid "$RUN/swift.pid"
stop_pid "$RUN/fastcgi.pid"
# azurite (stand-in for Azure Blob storage)
stop_pid "$RUN/azurite.pid"
# slapd (stand-in for Active Directory)
stop_pid "$RUN/slapd/slapd.pid"
# s3rver (stand-in for Amazon S3 and S3-compatible storage)
stop_pid "$RUN/s3rver.pid"
# maildev (stand-in for the SMTP server)
stop_pid "$RUN/maildev.pid"
if [ -f "$PG/data/PG_VERSION" ]; then
    PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
    if runuser -u postgres -- "$PGBIN/pg_ctl" -D "$PG/data" status >/dev/null; then
        runuser -u postgres -- "$PGBIN/pg_ctl" -D "$PG/data" -m fast -w stop >/dev/null
    fi
fi
echo "stopped"
