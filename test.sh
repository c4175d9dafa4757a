#!/usr/bin/env bash
# Builds every part and runs all tests under Mono.
set -e
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -nologo -v q
dotnet build GalviVia/example/Example.csproj -nologo -v q
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/Tests.dll -noshadow "$@"
