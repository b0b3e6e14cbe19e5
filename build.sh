#!/usr/bin/env bash
# Builds the native stand-in, the library and the tests, then runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
cmake -S stubs/native -B build/native -DCMAKE_BUILD_TYPE=Release > /dev/null
cmake --build build/native -j "$(nproc)"
dotnet build example/Example.csproj -nologo -v quiet
xvfb-run -a dotnet test tests/Renderer.Tests/Renderer.Tests.csproj -nologo
