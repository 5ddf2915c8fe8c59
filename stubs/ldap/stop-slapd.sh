#!/bin/sh
# Active Directory stand-in: stops the slapd and the bindname-proxy that start-slapd.sh started
# (by their pid files in stubs/ldap/run/).
RUN="$(cd "$(dirname "$0")" && pwd)/run"
for p in proxy slapd; do
    [ -f "$RUN/$p.pid" ] || continue
    PID=$(cat "$RUN/$p.pid")
    kill "$PID" 2>/dev/null || true
    i=0
    while kill -0 "$PID" 2>/dev/null && [ $i -lt 50 ]; do i=$((i + 1)); sleep 0.2; done
    rm -f "$RUN/$p.pid"
done
echo "AD stand-in stopped"
