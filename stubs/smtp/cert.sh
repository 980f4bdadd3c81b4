#!/usr/bin/env bash
# The mail server stand-in's certificate: a CA of its own and a server certificate for 127.0.0.1 and
# localhost signed by it, made once in FOLDER (ca.crt, ca.key, server.crt, server.key), and the CA made
# trusted on this machine so that SmtpClient's STARTTLS (Mono) accepts the server: as root in the system
# store (/usr/local/share/ca-certificates, update-ca-certificates, whose Mono hook, from Debian's
# ca-certificates-mono, runs cert-sync into Mono's store); otherwise in the user's Mono store (cert-sync --user).
#   bash stubs/smtp/cert.sh FOLDER
set -eu
dir=$1
mkdir -p "$dir"
cd "$dir"
id=$(printf %s "$dir" | md5sum | cut -c1-8)   # one CA per run folder, named after its path; a CA made anew
                                               # gets a subject of its own, so that Mono's store takes it too
if [ ! -f server.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout ca.key -out ca.crt \
    -subj "/CN=SolbeRio mail stand-in CA $id $(date +%s)" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=127.0.0.1" 2>/dev/null
  printf 'subjectAltName=IP:127.0.0.1,DNS:127.0.0.1,DNS:localhost\nextendedKeyUsage=serverAuth\n' > server.ext
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 \
    -extfile server.ext -out server.crt 2>/dev/null
  rm -f server.csr server.ext ca.srl
fi
if [ "$(id -u)" = 0 ]; then
  trusted=/usr/local/share/ca-certificates/solberio-smtp-$id.crt
  if ! cmp -s ca.crt "$trusted"; then
    cp ca.crt "$trusted"
    update-ca-certificates >/dev/null 2>&1
  fi
elif [ ! -f ca.synced ]; then
  cat /etc/ssl/certs/ca-certificates.crt ca.crt > ca-bundle.crt
  cert-sync --user ca-bundle.crt >/dev/null
  touch ca.synced
fi
