#!/usr/bin/env bash
# Runs CMD with the backend stand-in (stubs/Server) listening: restores the solution's packages,
# builds and starts the server, exports https_proxy and SSL_CERT_FILE so the app's hosts reach
# it, runs CMD, stops the server and returns CMD's status.
set -u
root="$(cd "$(dirname "$0")/.." && pwd)"
state="$(mktemp -d)"
# Packages are restored before the proxy is set, which answers only the app's hosts.
dotnet restore "$root/tougou_core.sln" -nologo -v q >"$state/restore.log" 2>&1 || { cat "$state/restore.log"; exit 1; }
dotnet build "$root/stubs/Server/Server.csproj" -nologo -v q -o "$state/bin" >"$state/build.log" 2>&1 || { cat "$state/build.log"; exit 1; }
dotnet "$state/bin/Server.dll" "$state" >"$state/server.log" 2>&1 &
pid=$!
for _ in $(seq 1 300); do
  [ -s "$state/proxy_port" ] && break
  kill -0 "$pid" 2>/dev/null || { cat "$state/server.log"; exit 1; }
  sleep 0.1
done
[ -s "$state/proxy_port" ] || { echo "backend stand-in did not start"; kill "$pid"; exit 1; }
export https_proxy="http://127.0.0.1:$(cat "$state/proxy_port")" SSL_CERT_FILE="$state/ca.pem" CURL_CA_BUNDLE="$state/ca.pem"
"$@"
status=$?
kill "$pid" 2>/dev/null
wait "$pid" 2>/dev/null
rm -rf "$state"
exit "$status"
