#!/usr/bin/env bash
# Builds what it needs, starts the Pub/Sub stand-in (stubs/PubSubStandIn) with its proxy on
# 127.0.0.1:$STANDIN_PORT (8085), trusts its test CA for Mono, then runs one of:
#   ./run.sh start   the provider, which reads the engine's calls from standard input
#   ./run.sh test    all tests
# and stops the stand-in when that ends, whether it passed or failed.
set -euo pipefail
cd "$(dirname "$0")"
mode="${1:?usage: ./run.sh start|test}"
port="${STANDIN_PORT:-8085}"
state="$PWD/.standin"

dotnet build stubs/PubSubStandIn -c Release -nologo -v q >&2
rm -rf "$state"
dotnet stubs/PubSubStandIn/bin/Release/net10.0/PubSubStandIn.dll --port "$port" --state "$state" --project demo \
    sub=topic oauth-sub=oauth-topic oauth-item-sub=oauth-topic oauth-event-sub=oauth-topic ack-sub=ack-topic \
    quiet-sub=quiet-topic grpc-sub=grpc-topic cross-sub=cross-topic cross-oauth-sub=cross-topic > "$state.log" 2>&1 &
standin=$!
trap 'kill $standin 2>/dev/null || true' EXIT
for _ in $(seq 1 100); do
    grep -q "Pub/Sub stand-in" "$state.log" 2>/dev/null && break
    kill -0 "$standin" 2>/dev/null || { cat "$state.log" >&2; exit 1; }
    sleep 0.3
done
cert-sync --user "$state/ca.pem" > /dev/null

# gRPC's C core on Linux reads its proxy from lower-case grpc_proxy and its roots from this file.
export grpc_proxy="http://127.0.0.1:$port" GRPC_DEFAULT_SSL_ROOTS_FILE_PATH="$state/ca.pem"
export STANDIN_STATE="$state" STANDIN_PROXY="http://127.0.0.1:$port"
case "$mode" in
    start)
        dotnet build src -nologo -v q >&2
        echo "Stand-in ready: CredentialFile=$state/oauth-client.json (OAuth) or $state/service-account.json, ProxyUri=$STANDIN_PROXY" >&2
        mono src/bin/Debug/net48/CaoProv.Google.CloudPubSub.exe
        ;;
    test)
        dotnet test tests/CaoProv.Google.CloudPubSub.Tests
        ;;
esac
