#!/bin/sh
# The installer's part, which the program reads and nothing in it writes: builds AccessFavorites,
# writes its settings under HKLM\Software\AccessFavorites into Mono's registry (.local/registry)
# and adds the same account to the stand-in server's accounts (.local/server). It never writes vu.
# Usage: ./install.sh USERNAME PASSWORD E-MAIL
set -e
cd "$(dirname "$0")"
[ $# -eq 3 ] || { echo "usage: $0 USERNAME PASSWORD E-MAIL" >&2; exit 2; }
dotnet build src
mkdir -p .local/registry .local/server
AF_username=$1 AF_x_password=$2 AF_x_email=$3 AF_install_folder=$PWD/src/bin/Debug/net48 MONO_REGISTRY_PATH=$PWD/.local/registry csharp -e '
var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\AccessFavorites");
foreach (var n in new[] {"username", "x_password", "x_email", "install_folder"})
	k.SetValue(n, Environment.GetEnvironmentVariable("AF_" + n));
k.SetValue("toolbar_button_guid", "");
k.Close();'
printf '%s\t%s\t%s\n' "$1" "$2" "$3" >> .local/server/accounts.txt
