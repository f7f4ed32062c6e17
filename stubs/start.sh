#!/usr/bin/env bash
# Starts the program on Linux with the stand-ins of this folder (Linux only; on Windows the user
# starts AlleLix.exe in its folder): builds the program, the host shim, the serial event launcher
# and the controllers stand-in, makes the virtual cable with socat (the program's end is
# /dev/ttyS20), starts the five controllers on the far end, then the program from its output
# folder through the launcher, on the given display. When the program exits, the helpers end.
#
# Usage: bash stubs/start.sh [toho|rkc] [on|off] [display]
#   toho|rkc  frames the controllers answer in (default toho; in 通信設定: LORRIRIA-1100 = Toho,
#             LORRIRIA-1000 = RKC)
#   on|off    BCC (default on; off needs Debag=true in the INI to be chosen in 通信設定)
#   display   X display (default $DISPLAY)
set -eu
here=$(cd "$(dirname "$0")" && pwd)
top=$(dirname "$here")
protocol=${1:-toho}
bcc=${2:-on}
export DISPLAY=${3:-${DISPLAY:-}}
out=$top/src/bin/Release/net48
far=/tmp/alleLix-controllers.tty

dotnet build "$top/src/AlleLix.csproj" -c Release -v q -nologo
mkdir -p "$here/bin"
gcc -shared -fPIC -o "$here/bin/hostshim.so" "$here/hostshim.c" -ldl
mcs -nologo -out:"$here/bin/SerialEventLauncher.exe" -r:System.Windows.Forms "$here/SerialEventLauncher.cs"
mcs -nologo -out:"$here/bin/Controllers.exe" "$here/Controllers.cs"

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
socat pty,link=/dev/ttyS20,raw,echo=0 "pty,link=$far,raw,echo=0" &
pids+=($!)
for i in $(seq 50); do [ -e "$far" ] && [ -e /dev/ttyS20 ] && break; sleep 0.1; done
mono "$here/bin/Controllers.exe" "$far" "$protocol" "$bcc" &
pids+=($!)

cd "$out"
# MONO_IOMAP maps the program's backslash paths for opening files but not for File.Exists, so
# Doc\x and Graph\x also stand as links of that literal name.
for f in Doc/* Graph/*; do ln -sfn "$f" "${f/\//\\}"; done
LD_PRELOAD="$here/bin/hostshim.so" MONO_IOMAP=all mono "$here/bin/SerialEventLauncher.exe" "$out/AlleLix.exe"
