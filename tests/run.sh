#!/usr/bin/env bash
# Builds listpcfromdomain, starts the local domain and runs the built exe under Mono as a user does.
cd "$(dirname "$0")/.."
dotnet build src/listpcfromdomain >/tmp/listpc-build.log 2>&1 || { cat /tmp/listpc-build.log; exit 1; }
bash tests/start-dc.sh || exit 1
trap 'kill "$(cat /tmp/listpc-dc/samba.pid)"' EXIT
exe=src/listpcfromdomain/bin/Debug/net48/listpcfromdomain.exe
domain='localhost/DC=example,DC=test'
user='Administrator@example.test'
out=$(mktemp -d)
passed=0 failed=0
check() { if [ "$2" = 0 ]; then passed=$((passed+1)); else failed=$((failed+1)); echo "FAIL: $1"; fi; }

# Export: one line per computer in the domain, with its name, DN and last logon from the directory.
mono "$exe" "$domain" "$user" 'Passw0rd!' "$out/pcs.txt"
samba-tool computer list --full-dn -H /tmp/listpc-dc/private/sam.ldb \
    | sed 's/^CN=\([^,]*\),.*/\1;&/' | sort >"$out/expected.txt"
sed -i '1s/^\xEF\xBB\xBF//' "$out/pcs.txt"
cut -d';' -f1,2 "$out/pcs.txt" | sort | diff "$out/expected.txt" - \
    && [ "$(wc -l <"$out/expected.txt")" -ge 4 ] \
    && grep -qx 'PC01;CN=PC01,CN=Computers,DC=example,DC=test;06/18/2022 04:26:40' "$out/pcs.txt"
check "export" $?

# Usage: fewer than four arguments print the usage line and exit with -1.
usage=$(mono "$exe" "$domain" "$user" 'Passw0rd!')
code=$?
[ "$usage" = "usage: appname.exe domain user password outfile" ] && [ $code = 255 ]
check "usage with three arguments (exit $code)" $?

# A failed bind prints the error and exits with -1.
err=$(mono "$exe" "$domain" "$user" 'wrong' "$out/none.txt" 2>&1 >/dev/null)
code=$?
[ $code = 255 ] && [ -n "$err" ]
check "wrong password (exit $code)" $?

rm -rf "$out"
echo "$passed passed, $failed failed"
[ $failed = 0 ]
