#!/usr/bin/env bash
# Makes (if missing) a self-signed localhost certificate in DIR, trusts it (system and Mono stores), and writes
# DIR/openssl.cnf that lets the cloud stand-in accept TLS 1.0 (start it with OPENSSL_CONF=DIR/openssl.cnf).
# usage: tls.sh DIR   (e.g. /work/main/.run/tls; certificates stay out of git)
set -euo pipefail
dir=${1:?usage: tls.sh DIR}
mkdir -p "$dir"
if [ ! -f "$dir/cert.pem" ] || [ ! -f "$dir/key.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=localhost \
    -addext subjectAltName=DNS:localhost,IP:127.0.0.1 -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
fi
if ! cmp -s "$dir/cert.pem" /usr/local/share/ca-certificates/lanvodex-localhost.crt; then
  cp "$dir/cert.pem" /usr/local/share/ca-certificates/lanvodex-localhost.crt
  update-ca-certificates >/dev/null 2>&1
  # Mono's store takes a replaced certificate of the same file name only from a full sync.
  cert-sync --quiet /etc/ssl/certs/ca-certificates.crt >/dev/null 2>&1
fi
cat > "$dir/openssl.cnf" <<'CNF'
openssl_conf = openssl_init

[openssl_init]
ssl_conf = ssl_sect

[ssl_sect]
system_default = system_default_sect

[system_default_sect]
MinProtocol = TLSv1
CipherString = DEFAULT@SECLEVEL=0
CNF
