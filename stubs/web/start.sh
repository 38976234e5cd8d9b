#!/usr/bin/env bash
# Starts the web stand-in (WebStandIn.cs) and runs the command given, with http_proxy and
# https_proxy pointing at it and MONO_IOMAP=all; stops it when the command ends.
# On the first run it makes a CA and a certificate for the stand-in's hosts with openssl, and
# trusts the CA for Mono with cert-sync --user. Build the solution first.
# Usage: stubs/web/start.sh COMMAND [ARGUMENTS...]
set -eu
here=$(cd "$(dirname "$0")" && pwd)
state=$here/state
port=${WEB_STANDIN_PORT:-18118}
mkdir -p "$state"
if [ ! -f "$state/standin.pfx" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=Web stand-in CA $(date +%s%N)" \
    -keyout "$state/ca.key" -out "$state/ca.pem" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=web stand-in" \
    -keyout "$state/standin.key" -out "$state/standin.csr" 2>/dev/null
  printf 'subjectAltName=DNS:comment.bilibili.com,DNS:api.live.bilibili.com,DNS:mp3.service.example,DNS:stats.service.example,DNS:update.example\n' > "$state/san.ext"
  openssl x509 -req -in "$state/standin.csr" -CA "$state/ca.pem" -CAkey "$state/ca.key" -CAcreateserial \
    -days 365 -extfile "$state/san.ext" -out "$state/standin.pem" 2>/dev/null
  openssl pkcs12 -export -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -inkey "$state/standin.key" -in "$state/standin.pem" -out "$state/standin.pfx"
fi
cert-sync --user --quiet "$state/ca.pem"
mono "$here/bin/Debug/net48/WebStandIn.exe" "$port" "$here/data" "$state/standin.pfx" "$here/../aria2/ffmpegx.exe" &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for _ in $(seq 50); do
  (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
  sleep 0.2
done
export http_proxy=http://127.0.0.1:$port https_proxy=http://127.0.0.1:$port MONO_IOMAP=all
"$@"
