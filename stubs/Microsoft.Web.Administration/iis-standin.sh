#!/usr/bin/env bash
# Installs or removes the IIS stand-in (see ServerManager.cs) where SNIChecker looks for IIS when it
# runs under Mono with MONO_IOMAP=all: the assembly in /InetSrv, the given applicationHost.config in
# /InetSrv/config, and the key HKLM\SOFTWARE\Microsoft\InetStp in Mono's machine registry.
#   iis-standin.sh install <applicationHost.config>
#   iis-standin.sh remove
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
key=/etc/mono/registry/LocalMachine/software/microsoft/inetstp

case "${1:-}" in
    install)
        [ -f "${2:-}" ] || { echo "usage: $0 install <applicationHost.config>" >&2; exit 2; }
        dotnet build "$here" -nologo -v quiet
        mkdir -p /InetSrv/config "$key"
        cp "$here/bin/Debug/net48/Microsoft.Web.Administration.dll" /InetSrv/
        cp "$2" /InetSrv/config/applicationHost.config
        ;;
    remove)
        rm -rf /InetSrv "$key"
        ;;
    *)
        echo "usage: $0 install <applicationHost.config> | remove" >&2
        exit 2
        ;;
esac
