# Stand-in for the PrineVan native engine: builds libPrineVan.so into native/bin, which PrineVan.csproj copies to its users' output.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
gcc -O2 -Wall -Wno-format-truncation -shared -fPIC -o bin/libPrineVan.so prinevan.c -lpthread
