#!/usr/bin/env bash
# Builds everything (src, stubs, examples, tests) and runs the xunit tests under Mono and Xvfb.
# Prints "N passed, N failed" as its last line and exits non-zero when a test fails.
set -u
cd "$(dirname "$0")"

bash build.sh || { echo "0 passed, 1 failed"; exit 1; }

packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"

Xvfb :97 -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
xvfb=$!
trap 'kill $xvfb 2>/dev/null' EXIT
export DISPLAY=:97
sleep 1

rm -f tests/results.xml
# The tests write settings to the registry: Mono keeps it under $HOME, so they get a home of their own.
home="$(mktemp -d)"
(cd "$home" && HOME="$home" mono --debug "$runner" "$OLDPWD/tests/bin/Debug/net48/Tests.dll" -xml "$OLDPWD/tests/results.xml" -parallel none -noshadow -appdomains denied)
rm -rf "$home"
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
