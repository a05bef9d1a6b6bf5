#!/usr/bin/env bash
# Builds the updater and runs it against stubs/updateserver.py, one case a job; the last line is "N passed, N failed".
cd "$(dirname "$0")/.." && dotnet build -nologo -v q || exit 1
dll=$PWD/bin/Debug/net10.0/Updater.dll tmp=$(mktemp -d) pass=0 fail=0
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
mkdir -p "$tmp/release/dev/autoupdater/pwhexgen" "$tmp/release/builds" "$tmp/zip"
printf 'ver5=http://updates.example/builds/new.zip' > "$tmp/release/dev/autoupdater/pwhexgen/nrgupdate"
printf 5 > "$tmp/zip/nrgupdate.ver"; echo new > "$tmp/zip/app.txt"
(cd "$tmp/zip" && python3 -m zipfile -c "$tmp/release/builds/new.zip" nrgupdate.ver app.txt)
python3 stubs/updateserver.py "$port" "$tmp/release" 2>/dev/null & stub=$!
trap 'kill $stub; rm -rf "$tmp"' EXIT
for i in $(seq 50); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done

run() { # run VERSIONFILE PORT: the updater in a fresh app folder $app holding that nrgupdate.ver and an old app.txt
  app=$(mktemp -d -p "$tmp"); printf %s "$1" > "$app/nrgupdate.ver"; echo old > "$app/app.txt"
  out=$(cd "$app" && http_proxy=http://127.0.0.1:$2 dotnet "$dll" < /dev/null 2>&1)
  files=$(cd "$app" && ls && cat app.txt nrgupdate.ver)
}
check() { # check NAME, after the test of a case
  if [ $? = 0 ]; then pass=$((pass + 1)); else fail=$((fail + 1)); printf 'FAILED: %s\n%s\n%s\n' "$1" "$out" "$files"; fi
}
updated=$'app.txt\nnrgupdate.ver\nnew\n5'

run 3 "$port"; [[ $out == *"Update Completed"* && $files == "$updated" ]]; check "older version updates"
run 5 "$port"; [[ $out == *"Version is the same"*"Updating cancelled"* && $files == $'app.txt\nnrgupdate.ver\nold\n5' ]]; check "same version"
run 7 "$port"; [[ $out == *"Version is newer than expected"* && $files == $'app.txt\nnrgupdate.ver\nold\n7' ]]; check "newer local version"
run abc "$port"; [[ $out == *"Version file is invalid"*"Update Completed"* && $files == "$updated" ]]; check "invalid version file"
run 3 1; [[ $out == *"Update info unreachable, something is misconfigured"* ]]; check "unreachable update info"
echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
