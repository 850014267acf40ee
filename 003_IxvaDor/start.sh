#!/usr/bin/env bash
# Starts IxvaDor with its stand-ins: the support server on 127.0.0.1 (port $SUPPORT_PORT, default
# 5080; reports stored in $SUPPORT_FOLDER, default /tmp/SupportServer), the URL override
# HKLM\SOFTWARE\NordaVo\UrlOverrides "IxvaDor" in mono's registry pointing at it, and stubs/ on PATH
# for explorer.exe. The arguments go to IxvaDor.exe; the server stops when the program ends.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
port="${SUPPORT_PORT:-5080}"
dotnet build -v q -nologo "$root/003_IxvaDor/src/IxvaDor.csproj" >/dev/null
dotnet build -v q -nologo "$root/stubs/SupportServer/SupportServer.csproj" >/dev/null

dotnet "$root/stubs/SupportServer/bin/Debug/net10.0/SupportServer.dll" "$port" "${SUPPORT_FOLDER:-/tmp/SupportServer}" &
server=$!
trap 'kill $server' EXIT

key="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/nordavo/urloverrides"
mkdir -p "$key"
printf '<values>\n<value name="IxvaDor"\ntype="string">http://127.0.0.1:%s</value>\n</values>\n' "$port" > "$key/values.xml"

PATH="$root/stubs:$PATH" mono "$root/003_IxvaDor/src/bin/Debug/net48/IxvaDor.exe" "$@"
