#!/usr/bin/env bash
# Builds the program, the InstallUtil stand-in and the tests, then runs the tests under Xvfb with
# a temporary HOME (under Mono, Documents and HKCU live there).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/ModBuilder.Tests/ModBuilder.Tests.csproj
runner="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export HOME="$(mktemp -d)" MONO_IOMAP=all PATH="$PWD/stubs:$PATH"
xvfb-run -a mono "$runner" bin/tests/ModBuilder.Tests.dll -noshadow -parallel none
