#!/usr/bin/env bash
# Builds Enterprise.sln and starts the host (scripts/start.sh), runs the xunit tests under Mono, then
# stops the host (scripts/stop.sh) however the tests end.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
trap 'bash scripts/stop.sh' EXIT
bash scripts/start.sh
dotnet test tests/Enterprise.Tests.csproj --no-build
