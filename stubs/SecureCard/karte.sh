#!/usr/bin/env bash
# Stand-in for the signature smart card: Windows shows the card's certificate and key in the
# user's certificate store. This makes a test certificate (serial 123456789) with its RSA key and
# puts both into Mono's CurrentUser/My store, where ZertifikatdienstSecureCard finds them.
set -euo pipefail
if certmgr -list -c My 2>/dev/null | grep -q "Testkarte"; then exit 0; fi
DIR=$(mktemp -d)
# Mono hands a store key to its TLS library as DER with each value padded to the key's size; a value
# that then starts with a zero byte is not strict DER and the key is lost (HasPrivateKey false).
# So the key is drawn again until d has 256 bytes and p, q, dp, dq, qinv have 128.
while :; do
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Registrierkassa Testkarte" \
    -set_serial 123456789 -keyout "$DIR/karte.key" -out "$DIR/karte.pem" 2>/dev/null
  openssl rsa -in "$DIR/karte.key" -traditional -outform DER 2>/dev/null | openssl asn1parse -inform DER \
    | awk '/INTEGER/ { n++; split($0, a, " l="); l = a[2] + 0; if (n == 4 && l < 256 || n > 4 && l < 128) kurz = 1 } END { exit kurz }' && break
done
openssl x509 -in "$DIR/karte.pem" -outform DER -out "$DIR/karte.cer"
openssl pkcs12 -export -in "$DIR/karte.pem" -inkey "$DIR/karte.key" -out "$DIR/karte.pfx" -passout pass:karte \
  -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
certmgr -add -c My "$DIR/karte.cer" >/dev/null
certmgr -importKey -c -p karte My "$DIR/karte.pfx" >/dev/null
rm -rf "$DIR"
