#!/usr/bin/env bash
# Starts the host example, which does a DirectShow graph's part for the renderer filter:
#   bash start.sh [--pages] file.wav     plays the file; --pages shows the filter's property pages
#   bash start.sh --register | --unregister
# The licence server stand-in runs meanwhile; the stand-in ASIO card writes what it plays to
# $ASIO_STANDIN_WAV (default ./played.wav).
set -u
args=()
for a in "$@"; do [ -e "$a" ] && a="$(realpath "$a")"; args+=("$a"); done
export ASIO_STANDIN_DRIVER="${ASIO_STANDIN_DRIVER:-Stand-in ASIO Card}"
export ASIO_STANDIN_CHANNELS="${ASIO_STANDIN_CHANNELS:-8}"
export ASIO_STANDIN_BUFFER="${ASIO_STANDIN_BUFFER:-512}"
export ASIO_STANDIN_WAV="${ASIO_STANDIN_WAV:-$PWD/played.wav}"
cd "$(dirname "$0")"
bash build.sh >/dev/null || exit 1

mono stubs/LicenseServer/bin/Debug/net48/LicenseServer.exe 8091 >/dev/null &
server=$!
export MULTICHANNELASIORENDERER_LICENSE_SERVER=http://127.0.0.1:8091
if [ -z "${DISPLAY:-}" ]; then
    Xvfb :98 -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
    xvfb=$!
    export DISPLAY=:98
fi
trap 'kill $server ${xvfb:-} 2>/dev/null' EXIT
echo "Stand-in ASIO card: \"$ASIO_STANDIN_DRIVER\", $ASIO_STANDIN_CHANNELS outputs, $ASIO_STANDIN_BUFFER frames per buffer, playing into $ASIO_STANDIN_WAV"
echo "Licence server stand-in: $MULTICHANNELASIORENDERER_LICENSE_SERVER (refuses every request); display: $DISPLAY"
sleep 1
mono --debug examples/Host/bin/Debug/net48/Host.exe "${args[@]}"
