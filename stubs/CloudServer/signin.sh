#!/usr/bin/env bash
# Signs the test user in to the cloud storage stand-in (started by start.sh) and points the add-in
# at it: writes the registry values the add-in reads (Mono keeps them under ~/.mono/registry):
# host=localhost, domain=$CLOUD_DOMAIN, access_token, username, userId, and service=http://localhost
# (usage data goes to this machine, not to the address the add-in names).
# Sign-in: GET /puboauth/token with "Authorization: Basic base64(user:password)" gives {"code"};
# POST /puboauth/token with grant_type=authorization_code&code=<code> gives {"access_token"}.
set -euo pipefail
domain="${CLOUD_DOMAIN:-cloudtest}"
user="${CLOUD_USER:-tester}"
base="https://$domain.egnyte.com"

code="$(curl -sf -u "$user:${CLOUD_PASSWORD:-tester-password}" "$base/puboauth/token?response_type=code" | sed -n 's/.*"code":"\([^"]*\)".*/\1/p')"
token="$(curl -sf -d grant_type=authorization_code -d "code=$code" "$base/puboauth/token" | sed -n 's/.*"access_token":"\([^"]*\)".*/\1/p')"
id="$(curl -sf -H "Authorization: OAUTH oauth_token=$token, oauth_version = 2.0" "$base/api/v2/users" | sed -n 's/.*"id":\([0-9]*\).*/\1/p')"
[ -n "$token" ] && [ -n "$id" ] || { echo "Sign-in failed"; exit 1; }

csharp -e "var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"SOFTWARE\\Egnyte\\Revit\\Token\");
k.SetValue(\"host\", \"localhost\"); k.SetValue(\"domain\", \"$domain\"); k.SetValue(\"access_token\", \"$token\");
k.SetValue(\"username\", \"$user\"); k.SetValue(\"userId\", \"$id\"); k.SetValue(\"service\", \"http://localhost\"); k.Close();" >/dev/null
echo "Signed in as $user (id $id); registry points the add-in at $base"
