#!/usr/bin/env bash
# Sets up and starts the cloud storage stand-in (idempotent):
#   stubs/CloudServer/start.sh <data folder>
# - a local CA and a certificate for localhost and $CLOUD_DOMAIN.egnyte.com, trusted by the machine
#   (update-ca-certificates) and by Mono (ca-certificates-mono);
# - an /etc/hosts line mapping $CLOUD_DOMAIN.egnyte.com to 127.0.0.1;
# - the test user $CLOUD_USER / $CLOUD_PASSWORD in <data>/.cloudserver/users.json (kept if present);
# - the server in the background on 127.0.0.1:443 (https) and :80 (http), serving <data>
#   (a server this script started on another folder is stopped first).
# Run as root. Environment: CLOUD_DOMAIN (default cloudtest), CLOUD_USER (tester),
# CLOUD_PASSWORD (tester-password), CLOUD_CERTS (/root/.cloudserver).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
data="$(mkdir -p "${1:?usage: start.sh <data folder>}" && cd "$1" && pwd)"
domain="${CLOUD_DOMAIN:-cloudtest}"
host="$domain.egnyte.com"
certs="${CLOUD_CERTS:-/root/.cloudserver}"
state="$data/.cloudserver"
mkdir -p "$certs" "$state"

# Trust stores: Debian's ca-certificates-mono copies the machine's CAs into Mono's store.
need=()
for p in ca-certificates ca-certificates-mono openssl curl; do dpkg -s "$p" >/dev/null 2>&1 || need+=("$p"); done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}"
fi

# A local CA, and a server certificate it signs for both names (remade when the domain changes).
if [ ! -f "$certs/ca.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Cloud stand-in local CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
    -keyout "$certs/ca.key" -out "$certs/ca.pem" 2>/dev/null
fi
if [ ! -f "$certs/server.pem" ] || ! openssl x509 -in "$certs/server.pem" -noout -ext subjectAltName | grep -q "DNS:$host"; then
  openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$certs/server.key" -out "$certs/server.csr" 2>/dev/null
  printf 'subjectAltName=DNS:localhost,DNS:%s,IP:127.0.0.1\nextendedKeyUsage=serverAuth\n' "$host" > "$certs/server.ext"
  openssl x509 -req -in "$certs/server.csr" -CA "$certs/ca.pem" -CAkey "$certs/ca.key" -CAcreateserial \
    -days 825 -extfile "$certs/server.ext" -out "$certs/server.pem" 2>/dev/null
fi
if ! cmp -s "$certs/ca.pem" /usr/local/share/ca-certificates/cloud-stand-in.crt; then
  cp "$certs/ca.pem" /usr/local/share/ca-certificates/cloud-stand-in.crt
  update-ca-certificates >/dev/null 2>&1
fi

grep -qE "^127\.0\.0\.1[[:space:]].*[[:space:]]$host([[:space:]]|\$)" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts

if [ ! -f "$state/users.json" ]; then
  cat > "$state/users.json" <<EOF
[{"id": 1, "username": "${CLOUD_USER:-tester}", "password": "${CLOUD_PASSWORD:-tester-password}",
  "email": "${CLOUD_USER:-tester}@$host", "first_name": "Test", "last_name": "User", "sso": false}]
EOF
fi

answers() { curl -s -o /dev/null -w '%{http_code}' "https://$host/api/v2/users" 2>/dev/null | grep -q 401; }
# One server a machine: the one this script started last (pid and data folder kept beside the certificates).
pid="$(cat "$certs/server.pid" 2>/dev/null || true)"
if [ -n "$pid" ] && kill -0 "$pid" 2>/dev/null; then
  if [ "$(cat "$certs/server.data")" = "$data" ] && answers; then
    echo "Cloud stand-in already running (pid $pid) on https://$host and https://localhost, data in $data"
    exit 0
  fi
  kill "$pid"
  while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
fi

dotnet build "$here/CloudServer.csproj" -nologo -v q -o "$certs/bin" >/dev/null
nohup dotnet "$certs/bin/CloudServer.dll" --data="$data" --cert="$certs/server.pem" --key="$certs/server.key" \
  > "$state/server.log" 2>&1 &
pid=$!
echo "$pid" > "$certs/server.pid"
echo "$data" > "$certs/server.data"
for _ in $(seq 60); do
  answers && break
  kill -0 "$pid" 2>/dev/null || { cat "$state/server.log"; exit 1; }
  sleep 0.5
done
answers || { echo "Cloud stand-in does not answer; see $state/server.log"; exit 1; }
echo "Cloud stand-in running (pid $pid) on https://$host and https://localhost, data in $data"
echo "Sign in and point the add-in here: $here/signin.sh   Stop: kill \$(cat $certs/server.pid)"
