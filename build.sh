#!/usr/bin/env bash
# Builds the program, the service's stand-in and the tests, then runs every test under Mono.
# Installs Debian's Mono packages first when they are missing.
set -euo pipefail
cd "$(dirname "$0")"
if ! dpkg -s mono-complete >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null
fi
dotnet build tests/BackEnd.Tests.csproj -c Release -nologo -v q
runner=$(dotnet nuget locals global-packages --list | sed "s/^global-packages: //")xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
mono "$runner" tests/bin/Release/net48/BackEnd.Tests.dll -noshadow -appdomains denied | tee /tmp/backend-tests.log
awk '/Total: /{gsub(",", ""); print $3 - $5 - $7 - $9 " passed, " $5 + $7 " failed"}' /tmp/backend-tests.log
