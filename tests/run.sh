#!/usr/bin/env bash
# Builds the host shim and runs the tests under Xvfb with it preloaded, as the program runs on
# Linux (the serial tests open a pseudo-terminal through Mono's SerialPort).
set -eu
top=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$top/stubs/bin"
gcc -shared -fPIC -o "$top/stubs/bin/hostshim.so" "$top/stubs/hostshim.c" -ldl
MONO_IOMAP=all LD_PRELOAD="$top/stubs/bin/hostshim.so" xvfb-run -a dotnet test "$top/tests/AlleLix.Tests.csproj"
