#!/usr/bin/env bash
# Installs what the build and the runs need when it is missing (Debian's mono-complete, xvfb,
# libgdiplus, gcc) and builds src/, stubs/, examples/ and tests/.
set -u
cd "$(dirname "$0")"
SUDO=""; [ "$(id -u)" != 0 ] && command -v sudo >/dev/null && SUDO="sudo"
if ! command -v mono >/dev/null || ! command -v Xvfb >/dev/null || ! command -v gcc >/dev/null || ! ls /usr/lib/libgdiplus.so* >/dev/null 2>&1; then
    $SUDO apt-get update -qq && DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -qq mono-complete xvfb libgdiplus gcc >/dev/null
fi
dotnet build MultichannelAsioRenderer.slnx -c Debug -v q -nologo
