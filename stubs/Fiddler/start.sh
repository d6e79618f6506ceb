#!/usr/bin/env bash
# Starts the stand-in Fiddler host (out/Fiddler/Fiddler.exe, built by `dotnet build tests/Tests.csproj`)
# with Willow loaded from its Scripts folder, replaying a sessions file (default: samples/sessions.txt).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
sessions="$(realpath "${1:-$here/samples/sessions.txt}")"
cd "$here/../.."
export MONO_IOMAP=all
export PATH="$PWD/out/Fiddler/scripts:$PATH"
if [ -z "${DISPLAY:-}" ]; then
    exec xvfb-run -a mono out/Fiddler/Fiddler.exe "$sessions"
fi
exec mono out/Fiddler/Fiddler.exe "$sessions"
