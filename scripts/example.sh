#!/usr/bin/env bash
# Installs the 32-bit Mono when missing, builds the example and runs it under it.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install-mono32.sh
dotnet build example -v q -nologo
/opt/mono32/bin/mono example/bin/Debug/net48/Example.exe
