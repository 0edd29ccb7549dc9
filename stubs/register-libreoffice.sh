#!/bin/bash
# Stand-in for LibreOffice's Windows installer: it writes the key that installer leaves in Windows' registry,
# HKLM\SOFTWARE\LibreOffice\LibreOffice\<major.minor> with the program's Path, into Mono's emulated registry
# (MONO_REGISTRY_PATH, else /etc/mono/registry), for the LibreOffice on PATH.
set -e
version=$(soffice --version | grep -o '[0-9]\+\.[0-9]\+' | head -n 1)
program=$(readlink -f "$(command -v soffice)")
key="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/libreoffice/libreoffice/$version"
mkdir -p "$key"
printf '<values>\n<value name="Path"\ntype="string">%s</value>\n</values>\n' "$program" > "$key/values.xml"
echo "LibreOffice $version registered: $program"
