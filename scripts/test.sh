#!/usr/bin/env bash
# Installs the 32-bit Mono when missing, builds the library and runs the tests under it.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install-mono32.sh
PATH=/opt/mono32/bin:$PATH dotnet test tests/Zaltefen.Tests "$@"
