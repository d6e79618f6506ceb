#!/usr/bin/env bash
# Starts the stand-in Fiddler host with Willow loaded from its Scripts folder, replaying a sessions
# file (default: samples/sessions.txt). The host folder is out/Fiddler (built by `dotnet build
# tests/Tests.csproj`), or the folder given second, such as one that WillowSetup installed into.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
sessions="$(realpath "${1:-$here/samples/sessions.txt}")"
cd "$here/../.."
host="$(realpath "${2:-out/Fiddler}")"
# ImageOpt runs the image tools from <host>/scripts, which Windows finds whatever its case: link Scripts
[ -e "$host/scripts" ] || ln -s Scripts "$host/scripts"
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
    exec xvfb-run -a mono "$host/Fiddler.exe" "$sessions"
fi
exec mono "$host/Fiddler.exe" "$sessions"
