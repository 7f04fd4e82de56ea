#!/usr/bin/env bash
# Builds Enterprise.sln and runs the xunit tests under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build Enterprise.sln
dotnet test tests/Enterprise.Tests.csproj --no-build
