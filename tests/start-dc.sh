#!/usr/bin/env bash
# Provisions a throwaway Samba AD domain EXAMPLE.TEST with a few computers and starts it on loopback.
# The samba process id is kept in /tmp/listpc-dc/samba.pid; starting again replaces that samba.
set -e
dir=/tmp/listpc-dc
answers() { (exec 3<>/dev/tcp/127.0.0.1/389) 2>/dev/null; }
if [ -f "$dir/samba.pid" ]; then
    kill "$(cat "$dir/samba.pid")" 2>/dev/null || true
    for i in $(seq 50); do answers || break; sleep 0.2; done
fi
rm -rf "$dir"
mkdir -p "$dir"
samba-tool domain provision --targetdir="$dir" --realm=EXAMPLE.TEST --domain=EXAMPLE \
    --host-name=dc1 --dns-backend=NONE --adminpass='Passw0rd!' \
    --option='interfaces = lo' --option='bind interfaces only = yes' >"$dir/provision.log" 2>&1 \
    || { cat "$dir/provision.log" >&2; exit 1; }
conf="$dir/etc/smb.conf"
samba-tool ou add OU=Servers,DC=example,DC=test -s "$conf" >/dev/null
samba-tool computer add PC01 -s "$conf" >/dev/null
samba-tool computer add PC02 -s "$conf" >/dev/null
samba-tool computer add SRV01 --computerou=OU=Servers -s "$conf" >/dev/null
# PC01 has logged on at file time 133000000000000000, 06/18/2022 04:26:40 UTC; the others never.
printf 'dn: CN=PC01,CN=Computers,DC=example,DC=test\nchangetype: modify\nreplace: lastLogon\nlastLogon: 133000000000000000\n' \
    | ldbmodify -H "$dir/private/sam.ldb" >/dev/null
samba -i -M single -s "$conf" --option='ldap server require strong auth = no' </dev/null >"$dir/samba.log" 2>&1 &
echo $! >"$dir/samba.pid"
for i in $(seq 100); do answers && exit 0; sleep 0.5; done
echo "samba did not answer on port 389; see $dir/samba.log" >&2
exit 1
