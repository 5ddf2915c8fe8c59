#!/bin/sh
# Active Directory stand-in: starts Debian's slapd (packages slapd, ldap-utils; gcc builds the relay)
# with the domain example.com of data.ldif (schema ad.schema, configuration slapd.conf), in place of
# a Windows domain controller at 127.0.0.1:389. slapd itself listens on 127.0.0.1:3890; in front of
# it on 127.0.0.1:389, bindname-proxy turns AD bind names (user@example.com, EXAMPLE\user) into DNs.
# Its files live in stubs/ldap/run/; the directory is loaded afresh at each start. Does nothing when
# it is running already. Stop it with stop-slapd.sh. Run as root (port 389, /etc/hosts).
# Mono's System.DirectoryServices reads the text after "LDAP://" as a host name, so the names that
# the programs use that way (LDAP://RootDSE, LDAP://CN=Partitions,<configurationNamingContext>)
# are added to /etc/hosts as 127.0.0.1.
set -e
DIR=$(cd "$(dirname "$0")" && pwd)
RUN="$DIR/run"
URL=ldap://127.0.0.1:389/

for name in RootDSE "CN=Partitions,CN=Configuration,DC=example,DC=com"; do
    grep -qF " $name" /etc/hosts || echo "127.0.0.1 $name" >> /etc/hosts
done

running() { [ -f "$RUN/$1.pid" ] && kill -0 "$(cat "$RUN/$1.pid")" 2>/dev/null; }
if running slapd && running proxy; then
    echo "AD stand-in is running already on $URL"
    exit 0
fi
"$DIR/stop-slapd.sh" >/dev/null
# Debian's own slapd service (started when the package is installed) holds port 389: stop it.
if [ -s /run/slapd/slapd.pid ] && kill -0 "$(cat /run/slapd/slapd.pid)" 2>/dev/null; then
    service slapd stop >/dev/null 2>&1 || kill "$(cat /run/slapd/slapd.pid)"
    sleep 1
fi

rm -rf "$RUN"
mkdir -p "$RUN/db"
sed -e "s|@LDAPDIR@|$DIR|g" -e "s|@RUNDIR@|$RUN|g" "$DIR/slapd.conf" > "$RUN/slapd.conf"
HOST=$(hostname -f 2>/dev/null || hostname)
printf 'dn:\ndefaultNamingContext: DC=example,DC=com\nconfigurationNamingContext: CN=Configuration,DC=example,DC=com\ndNSHostName: %s\n' \
    "$HOST" > "$RUN/rootdse.ldif"
slapadd -q -f "$RUN/slapd.conf" -l "$DIR/data.ldif"
slapd -f "$RUN/slapd.conf" -h ldap://127.0.0.1:3890/
cc -O2 -o "$RUN/bindname-proxy" "$DIR/bindname-proxy.c"
"$RUN/bindname-proxy" 389 3890 "$RUN/proxy.pid"

i=0
until ldapsearch -x -H "$URL" -s base -b "" defaultNamingContext >/dev/null 2>&1; do
    i=$((i + 1))
    if [ $i -ge 50 ]; then echo "the AD stand-in did not answer on $URL" >&2; exit 1; fi
    sleep 0.2
done
echo "AD stand-in is running on $URL"
