#!/usr/bin/env bash
# Compila, sobe o site (start.sh), roda os testes e para o que subiu. Termina com "N passed, N failed".
raiz=$(cd "$(dirname "$0")" && pwd)
cd "$raiz"
./start.sh || exit 1
mkdir -p run
dotnet test tests/Web.Tests 2>&1 | tee run/test.log
rc=${PIPESTATUS[0]}
./stop.sh
passed=$(grep -oE 'Passed: +[0-9]+' run/test.log | tail -1 | grep -oE '[0-9]+')
failed=$(grep -oE 'Failed: +[0-9]+' run/test.log | tail -1 | grep -oE '[0-9]+')
echo "${passed:-0} passed, ${failed:-0} failed"
exit $rc
