#!/usr/bin/env bash
# Backend stand-in setup: points the code's host names at 127.0.0.1 and makes a self-signed certificate the OS trusts (idempotent; run as root).
set -euo pipefail

CERT_DIR="${BACKEND_CERT_DIR:-/etc/calsatra-backend}"
HOSTS=(auth.calsatra.example api.calsatra.example applytics.calsatra.example
       auth-test.calsatra.example api-test.calsatra.example applytics-test.calsatra.example
       auth-pre-prod.calsatra.example api-pre-prod.calsatra.example tp.calsatra.example
       downloads.calsatra.example)

for host in "${HOSTS[@]}"; do
  if grep -Eq "^127\.0\.0\.1[[:space:]]+([^#]*[[:space:]])?${host//./\\.}([[:space:]]|$)" /etc/hosts; then
    echo "hosts: $host already points at 127.0.0.1"
  else
    echo "127.0.0.1 $host" >> /etc/hosts
    echo "hosts: added 127.0.0.1 $host"
  fi
done

mkdir -p "$CERT_DIR"
covers_all() {
  local names; names=$(openssl x509 -in "$CERT_DIR/backend.crt" -noout -ext subjectAltName 2>/dev/null) || return 1
  for host in "${HOSTS[@]}"; do [[ "$names" == *"DNS:$host"* ]] || return 1; done
}
if [[ -s "$CERT_DIR/backend.crt" && -s "$CERT_DIR/backend.key" ]] && covers_all; then
  echo "certificate: keeping $CERT_DIR/backend.crt"
else
  san=$(printf 'DNS:%s,' "${HOSTS[@]}")
  openssl req -x509 -newkey rsa:2048 -nodes -days 825 -sha256 \
    -keyout "$CERT_DIR/backend.key" -out "$CERT_DIR/backend.crt" \
    -subj "/CN=CalsaTra backend stand-in" \
    -addext "subjectAltName=${san%,}" \
    -addext "basicConstraints=critical,CA:TRUE" \
    -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
    -addext "extendedKeyUsage=serverAuth" 2>/dev/null
  chmod 600 "$CERT_DIR/backend.key"
  echo "certificate: made $CERT_DIR/backend.crt and backend.key (RSA 2048, names: ${HOSTS[*]})"
fi

TRUSTED=/usr/local/share/ca-certificates/calsatra-backend.crt
if cmp -s "$CERT_DIR/backend.crt" "$TRUSTED"; then
  echo "trust: $TRUSTED already in place"
else
  install -m 644 "$CERT_DIR/backend.crt" "$TRUSTED"
  update-ca-certificates >/dev/null 2>&1
  echo "trust: installed $TRUSTED and ran update-ca-certificates"
fi

# The clients compare X509Certificate.GetPublicKeyString(): the hex of the DER RSAPublicKey.
PIN=$(openssl x509 -in "$CERT_DIR/backend.crt" -noout -pubkey \
  | openssl rsa -pubin -RSAPublicKey_out -outform DER 2>/dev/null | od -An -v -tx1 | tr -d ' \n' | tr 'a-f' 'A-F')
echo "pin: the stand-in's public key string (the value the code compares with its pinned key):"
echo "$PIN"
