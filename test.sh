#!/bin/sh
# Builds the Shell32 and User32 stand-ins, then builds the library, its tests and the example and
# runs the tests under Mono in a virtual X display.
set -e
cd "$(dirname "$0")"

mkdir -p stubs/bin
gcc -shared -fPIC -Wall -o stubs/bin/libShell32.so stubs/Shell32.c -lgdiplus
gcc -shared -fPIC -Wall -o stubs/bin/libUser32.so stubs/User32.c -lgdiplus

# Windows paths with backslashes map to real folders, the machine-wide registry lives in a fresh
# folder of the tests' own, and Mono finds the stand-ins for Shell32.dll and User32.dll.
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$(mktemp -d)"
export LD_LIBRARY_PATH="$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"

dotnet build Utilities.slnx
xvfb-run -a dotnet test Utilities.slnx --no-build "$@"
