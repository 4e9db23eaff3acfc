#!/usr/bin/env bash
# Starts the page with run.sh, then runs the tests against it.
set -euo pipefail
cd "$(dirname "$0")"
./run.sh
dotnet test tests/PageTests.csproj --nologo
