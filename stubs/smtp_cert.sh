#!/usr/bin/env bash
# Makes the SMTP stand-in's certificate for "localhost" (stubs/localhost.crt, .key) and trusts it
# system-wide, which Mono's store follows (ca-certificates-mono). Needs root.
set -euo pipefail
cd "$(dirname "$0")"
[ -f localhost.crt ] || openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=localhost \
  -addext subjectAltName=DNS:localhost -keyout localhost.key -out localhost.crt 2>/dev/null
cp localhost.crt /usr/local/share/ca-certificates/dc-stub-localhost.crt
update-ca-certificates >/dev/null 2>&1
cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null 2>&1 || true
