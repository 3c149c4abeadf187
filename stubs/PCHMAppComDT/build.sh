#!/usr/bin/env bash
# Builds the stand-in for PCHMAppComDT.dll, the step-logging library of the target machine, which
# can't be had: a 32-bit DLL exporting OutPutView of PCHMAppComDT.c. Needs Debian's
# gcc-mingw-w64-i686. The DLL goes to bin/; put it beside RENVEBEX.exe.
set -euo pipefail
cd "$(dirname "$0")"

mkdir -p bin
i686-w64-mingw32-gcc -shared -O2 -Wall -o bin/PCHMAppComDT.dll PCHMAppComDT.c -Wl,--kill-at
