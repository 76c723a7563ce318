#!/usr/bin/env bash
# Builds everything (src, stubs, examples, tests) and runs the xunit tests under Mono and Xvfb.
# Prints "N passed, N failed" as its last line and exits non-zero when a test fails.
set -u
cd "$(dirname "$0")"

SUDO=""; [ "$(id -u)" != 0 ] && command -v sudo >/dev/null && SUDO="sudo"
if ! command -v mono >/dev/null || ! command -v Xvfb >/dev/null || ! ls /usr/lib/libgdiplus.so* >/dev/null 2>&1; then
    $SUDO apt-get update -qq && DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -qq mono-complete xvfb libgdiplus >/dev/null
fi

dotnet build MultichannelAsioRenderer.slnx -c Debug -v q -nologo || { echo "0 passed, 1 failed"; exit 1; }

packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"

Xvfb :97 -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
xvfb=$!
trap 'kill $xvfb 2>/dev/null' EXIT
export DISPLAY=:97 MONO_IOMAP=all
sleep 1

rm -f tests/results.xml
mono "$runner" tests/bin/Debug/net48/Tests.dll -xml tests/results.xml -parallel none
python3 - <<'PY'
import xml.etree.ElementTree as ET, sys
try:
    r = ET.parse("tests/results.xml").getroot()
    ran = sum(int(a.get("total", 0)) for a in r.iter("assembly"))
    failed = sum(int(a.get("failed", 0)) + int(a.get("errors", 0)) for a in r.iter("assembly"))
    print(f"{ran - failed} passed, {failed} failed")
    sys.exit(1 if failed or ran == 0 else 0)
except Exception:
    print("0 passed, 1 failed")
    sys.exit(1)
PY
