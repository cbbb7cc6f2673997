#!/usr/bin/env bash
# Makes the self-signed certificate for localhost that the EWS stand-in (stubs/ExchangeServer) serves with,
# as stubs/localhost.crt and stubs/localhost.key, and adds it to Mono's trust store for this user, so that
# the program's certificate check (no SSL policy errors) passes against the stand-in.
# Each certificate gets its own subject: cert-sync files the BTLS store by subject, and would drop a new
# certificate of the same subject along with the old one it replaces.
set -euo pipefail
cd "$(dirname "$0")"
openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=localhost/O=EWS stand-in $(date +%s%N)" -addext subjectAltName=DNS:localhost \
  -keyout localhost.key -out localhost.crt 2>/dev/null
cert-sync --user localhost.crt
