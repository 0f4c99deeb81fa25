#!/bin/bash
# Starts the local services for AzureBlobTransfer and runs it against them: Azurite's blob
# service over HTTPS on 127.0.0.1 with basic OAuth checks, and the sign-in stand-in
# token-server.js. Creates the container, uploads the files under BLOBS_FROM (if set) by their
# relative paths, then runs the program with the given arguments under Mono (and Xvfb when
# there is no display). Both services stop when the program ends.
# Usage: stubs/run.sh ACCOUNT CONTAINER CLIENTID TENANTID SECRET CSV LANG
# Settings: SIGNIN_TENANT_ID, SIGNIN_CLIENT_ID, SIGNIN_CLIENT_SECRET (what the stand-in accepts),
# BLOB_PORT, TOKEN_PORT, AZURITE_LOCATION (blob data kept between runs), BLOBS_FROM, APP_EXE.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
account="$1"
container="$2"
tenant="${SIGNIN_TENANT_ID:-local-tenant}"
client="${SIGNIN_CLIENT_ID:-local-client}"
secret="${SIGNIN_CLIENT_SECRET:-local-secret}"
blob_port="${BLOB_PORT:-10000}"
token_port="${TOKEN_PORT:-10100}"
location="${AZURITE_LOCATION:-$here/.azurite}"
exe="${APP_EXE:-$here/../AzureBlobTransfer/bin/Debug/net48/AzureBlobTransfer.exe}"
cert="$here/.cert/cert.pem"
key="$here/.cert/key.pem"
mkdir -p "$location"

if [ ! -f "$cert" ]; then
  mkdir -p "$here/.cert"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/O=AzureBlobTransfer local $(date +%s)/CN=127.0.0.1" \
    -addext subjectAltName=IP:127.0.0.1,DNS:127.0.0.1,DNS:localhost -keyout "$key" -out "$cert" 2>/dev/null
  cert-sync --quiet --user "$cert" >/dev/null
fi

export AZURITE_ACCOUNTS="$account:$(openssl rand -base64 32)"
"$here/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort "$blob_port" \
  --cert "$cert" --key "$key" --oauth basic --skipApiVersionCheck --location "$location" \
  --debug "$location/debug.log" >"$location/azurite.log" 2>&1 &
azurite_pid=$!
node "$here/token-server.js" "$token_port" "$cert" "$key" "$tenant" "$client" "$secret" >"$location/token-server.log" 2>&1 &
token_pid=$!
trap 'kill $azurite_pid $token_pid 2>/dev/null || true' EXIT

for _ in $(seq 100); do
  if curl -s --cacert "$cert" -o /dev/null "https://127.0.0.1:$blob_port/" &&
     curl -s --cacert "$cert" -o /dev/null "https://127.0.0.1:$token_port/"; then break; fi
  sleep 0.2
done

token="$(curl -s --cacert "$cert" "https://127.0.0.1:$token_port/$tenant/oauth2/v2.0/token" \
  --data-urlencode grant_type=client_credentials --data-urlencode "client_id=$client" \
  --data-urlencode "client_secret=$secret" --data-urlencode scope=https://storage.azure.com/.default |
  sed -n 's/.*"access_token":"\([^"]*\)".*/\1/p')"
blob_service() {
  curl -s --cacert "$cert" -o /dev/null -w '%{http_code}' -H "Authorization: Bearer $token" \
    -H "x-ms-version: 2021-08-06" "$@"
}
status="$(blob_service -X PUT "https://127.0.0.1:$blob_port/$account/$container?restype=container")"
case "$status" in 201|409) ;; *) echo "container $container not created: HTTP $status" >&2; exit 1 ;; esac
if [ -n "$BLOBS_FROM" ]; then
  (cd "$BLOBS_FROM" && find . -type f | sed 's|^\./||') | while read -r name; do
    status="$(blob_service -X PUT -H "x-ms-blob-type: BlockBlob" --data-binary "@$BLOBS_FROM/$name" \
      "https://127.0.0.1:$blob_port/$account/$container/$name")"
    [ "$status" = 201 ] || { echo "blob $name not uploaded: HTTP $status" >&2; exit 1; }
  done
fi

export AZURE_AUTHORITY_HOST="https://127.0.0.1:$token_port"
export AZURE_BLOB_ENDPOINT="https://127.0.0.1:$blob_port/$account"
if [ -z "$DISPLAY" ]; then set -- xvfb-run -a mono "$exe" "$@"; else set -- mono "$exe" "$@"; fi
"$@"
