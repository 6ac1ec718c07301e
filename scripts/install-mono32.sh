#!/usr/bin/env bash
# Installs Mono and a 32-bit Mono runtime at /opt/mono32 (the library reads 4-byte pointers). Skipped when present.
set -euo pipefail
if [ -x /opt/mono32/bin/mono ] && command -v mono >/dev/null && /opt/mono32/bin/mono --version >/dev/null 2>&1; then exit 0; fi
case "$(uname -m)" in
  x86_64) arch=i386 ;;
  aarch64|arm64) arch=armhf ;;
  *) echo "no 32-bit runtime for $(uname -m)" >&2; exit 1 ;;
esac
export DEBIAN_FRONTEND=noninteractive
dpkg --add-architecture "$arch"
apt-get update -qq
apt-get install -y -qq --no-install-recommends mono-complete "libc6:$arch" "zlib1g:$arch" "libgssapi-krb5-2:$arch" >/dev/null
tmp=$(mktemp -d)
(cd "$tmp" && apt-get download -qq "mono-runtime-sgen:$arch" "mono-runtime-common:$arch" && for f in *.deb; do dpkg -x "$f" root; done)
mkdir -p /opt/mono32/bin /opt/mono32/lib /opt/mono32/etc
cp "$tmp"/root/usr/bin/mono-sgen /opt/mono32/bin/mono
find "$tmp"/root/usr/lib -name '*.so*' -exec cp -a {} /opt/mono32/lib/ \;
ln -sfn /usr/lib/mono /opt/mono32/lib/mono
cp -a "$tmp"/root/etc/mono /opt/mono32/etc/
rm -rf "$tmp"
