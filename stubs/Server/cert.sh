#!/usr/bin/env bash
# Makes the mail stand-in's certificate (CN=localhost) once, in ~/.launcher-mail, and trusts it
# for Mono. One certificate for the machine: two trusted ones of the same name confuse Mono's TLS.
set -euo pipefail
dir=$HOME/.launcher-mail
mkdir -p "$dir"
if [ ! -f "$dir/mail.pfx" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
    -addext subjectAltName=DNS:localhost -addext basicConstraints=critical,CA:TRUE \
    -keyout "$dir/mail.key" -out "$dir/mail.pem" 2>/dev/null
  openssl pkcs12 -export -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 \
    -inkey "$dir/mail.key" -in "$dir/mail.pem" -out "$dir/mail.pfx"
fi
cert-sync --quiet --user "$dir/mail.pem"
