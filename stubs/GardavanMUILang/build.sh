#!/usr/bin/env bash
# Builds the stand-in for GardavanMUILang.dll, the language resource library of the target machine,
# which can't be had: a 32-bit resource-only DLL holding string 101 of GardavanMUILang.rc. Needs
# Debian's binutils-mingw-w64-i686. The DLL goes to bin/; put it beside RENVEBEX.exe.
set -euo pipefail
cd "$(dirname "$0")"

mkdir -p bin
i686-w64-mingw32-windres --preprocessor=cat GardavanMUILang.rc -O coff -o bin/GardavanMUILang.res.o
i686-w64-mingw32-ld --dll -e 0 -o bin/GardavanMUILang.dll bin/GardavanMUILang.res.o
