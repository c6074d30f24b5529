#!/usr/bin/env bash
# Builds everything and runs the tests.
# As root on Linux the tests run in a network namespace of their own: loopback and one end of a veth pair
# (10.240.0.1/24, multicast routed to it), so the SSDP multicast of the discovery and UPnP tests never
# leaves the machine. Elsewhere those two tests fail with a note, and nothing is sent.
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build tests/SAT_IP_Transcoder.Tests

if [ "$(id -u)" != 0 ] || ! command -v ip >/dev/null 2>&1; then
  exec dotnet test tests/SAT_IP_Transcoder.Tests --no-build
fi

ns=satip-test
peer=satip-test-peer
cleanup() { ip netns del "$ns" 2>/dev/null || true; ip netns del "$peer" 2>/dev/null || true; }
cleanup
trap cleanup EXIT
ip netns add "$ns"
ip netns add "$peer"
ip -n "$ns" link set lo up
ip link add satip0 netns "$ns" type veth peer name satip1 netns "$peer"
ip -n "$ns" addr add 10.240.0.1/24 dev satip0
ip -n "$ns" link set satip0 up
ip -n "$peer" link set satip1 up
ip -n "$ns" route add 224.0.0.0/4 dev satip0

SATIP_TEST_ADDRESS=10.240.0.1 ip netns exec "$ns" dotnet test tests/SAT_IP_Transcoder.Tests --no-build
