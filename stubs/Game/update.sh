#!/bin/sh
# Stand-in for the program's updater (Update.exe from the server's "Update" channel, started with the encrypted
# update information as its argument): prints the argument, appends it to $DH_STAND_IN_DIR/updater.log and exits.
echo "updater stand-in: $*"
if [ -n "$DH_STAND_IN_DIR" ]; then echo "$*" >> "$DH_STAND_IN_DIR/updater.log"; fi
exit 0
