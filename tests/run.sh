#!/usr/bin/env bash
# Builds the solution, then runs its tests with IPCollect's service replaced by the stand-in in
# stubs/ (an HTTPS proxy on 127.0.0.1, trusted through a test CA made here; nothing kept in git).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build

work=tests/.work
rm -rf "$work" && mkdir -p "$work"
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=ZalroLor test CA" \
  -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=keyCertSign,cRLSign" \
  -keyout "$work/ca.key" -out "$work/ca.pem" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=www.vendor.example" \
  -keyout "$work/server.key" -out "$work/server.csr" 2>/dev/null
printf 'subjectAltName=DNS:www.vendor.example\n' > "$work/san.ext"
openssl x509 -req -days 2 -in "$work/server.csr" -CA "$work/ca.pem" -CAkey "$work/ca.key" \
  -CAcreateserial -extfile "$work/san.ext" -out "$work/server.pem" 2>/dev/null

# Mono's user store under this folder, so the test CA is trusted by these tests alone.
export XDG_CONFIG_HOME="$PWD/$work/config"
cert-sync --quiet --user "$work/ca.pem"

python3 stubs/ipcollect_server.py "$work/server.pem" "$work/server.key" "$work/port" &
stub=$!
trap 'kill $stub 2>/dev/null' EXIT
for _ in $(seq 50); do [ -s "$work/port" ] && break; sleep 0.1; done

DOTNET_CLI_TELEMETRY_OPTOUT=1 http_proxy="http://127.0.0.1:$(cat "$work/port")" no_proxy= \
  dotnet test --no-build
