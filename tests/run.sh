#!/usr/bin/env bash
# Builds the program and runs each job against the stand-ins of stubs/, as a user runs it, in a fresh folder.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/src" -nologo -v q > /dev/null || exit 1
cd "$(mktemp -d)"
python3 "$root/stubs/sqlserver.py" "$root/stubs/products.sql" 2> /dev/null & sql=$!
python3 "$root/stubs/upload.py" up secret 2> /dev/null & upload=$!
trap 'kill $sql $upload' EXIT
sleep 1
passed=0 failed=0
result() { if [ $? = 0 ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi; }
ini='\BraroRex\BraroRex.ini' csv='\BraroRex\BraroRex.csv' program=$root/src/bin/Debug/net10.0/BraroRex
# IniFile's rules: a line with no '=' and one with an empty key are skipped, the later value wins,
# and an empty value drops a key until a later line sets it again.
{ printf '[BraroRex]\n=orphan\nToken=wrong\nSql=SELECT 1\nSql=\n'; cat "$root/src/BraroRex.ini"; } > "$ini"
out=$("$program" 2>&1)
printf 'code,name,price\n"A1","Bolt, ""large""","1.5"\n"B2","Käse","2.25"\n"C3","","3.75"\n' | cmp -s - "$csv"; result export
[ -z "$out" ] && cmp -s "$csv" up/7/products.csv && printf 'code,code\nname,name\nprice,price\n' | cmp -s - up/7/map.csv; result upload
rm -rf up
echo Token=wrong >> "$ini"
out=$("$program" 2>&1)
[[ $out == *"StatusCode: 403"*"Wrong token" && ! -e up ]]; result 'wrong token'
echo "$passed passed, $failed failed"
[ $failed = 0 ]
