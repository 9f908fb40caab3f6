#!/usr/bin/env bash
# Starts the tenant server stand-in as https://oak.tenants.example on this machine: maps the
# host name to 127.0.0.1, makes a self-signed certificate once and has this machine trust it,
# then runs the server in the background (log: $OAK_TENANT_DATA/server.log).
set -euo pipefail
cd "$(dirname "$0")"
command -v curl >/dev/null && command -v openssl >/dev/null && command -v update-ca-certificates >/dev/null \
	|| { apt-get update -qq && apt-get install -y -qq curl openssl ca-certificates >/dev/null; }
data=${OAK_TENANT_DATA:-/tmp/oak-tenant}
mkdir -p "$data"

grep -q "oak.tenants.example" /etc/hosts || echo "127.0.0.1 oak.tenants.example" >> /etc/hosts

if [ ! -f "$data/tenant.crt" ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=oak.tenants.example" \
		-addext "subjectAltName=DNS:oak.tenants.example" -keyout "$data/tenant.key" -out "$data/tenant.crt" 2>/dev/null
fi
if ! cmp -s "$data/tenant.crt" /usr/local/share/ca-certificates/oak-tenant.crt; then
	cp "$data/tenant.crt" /usr/local/share/ca-certificates/oak-tenant.crt
	update-ca-certificates >/dev/null
fi

if curl -s -o /dev/null https://oak.tenants.example/logo.png; then
	echo "tenant server already running"
	exit 0
fi
dotnet build -v q -nologo . >/dev/null
OAK_TENANT_DATA="$data" nohup dotnet bin/Debug/net10.0/TenantServer.dll > "$data/server.log" 2>&1 &
for i in $(seq 1 60); do
	curl -s -o /dev/null https://oak.tenants.example/logo.png && { echo "tenant server running"; exit 0; }
	sleep 0.5
done
echo "tenant server did not start:"; cat "$data/server.log"; exit 1
