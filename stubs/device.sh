#!/bin/bash
# Stand-in for the controller that boots the MMI: its disks, its registry and its reboots.
# The USB disk is /USBDisk/USBAutoTest, a file server's share \\srv\share the folder /srv/share.
# The MMI is started again each time it ends with the reboot code (99); any other code ends this.
# Before each start, the boot install: the package that HKLM\Init InstallPackage names is installed once,
# which takes it off \DiskC and clears the value.
HERE=$(cd "$(dirname "$0")" && pwd)
export MONO_IOMAP=all
export MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH:-/var/lib/autotestce/registry}
if [ ! -d "$MONO_REGISTRY_PATH" ]; then
    mkdir -p "$MONO_REGISTRY_PATH"
    cp -r "$HERE/device/registry/." "$MONO_REGISTRY_PATH"
fi
mkdir -p /DiskC /DiskA /DiskC/Res/Maker/Common
export PATH="$HERE/device/bin:$PATH"
# the controller's window system, which gives the MMI back its keys when a message box closes
matchbox-window-manager -use_titlebar no > /dev/null 2>&1 &
INIT="$MONO_REGISTRY_PATH/LocalMachine/init/values.xml"
while true; do
    PACKAGE=$(tr -d '\n' 2>/dev/null < "$INIT" | sed -n 's/.*<value name="InstallPackage"[^>]*>\([^<]*\)<.*/\1/p' | tr / '\\')
    if [ -n "$PACKAGE" ]; then
        echo "device: install $PACKAGE" >&2
        rm -f "$(echo "$PACKAGE" | tr '\\' /)"
        sed -i '/<value name="InstallPackage"/,/<\/value>/d' "$INIT"
    fi
    mono "$HERE/../bin/MMI.exe"
    CODE=$?
    if [ $CODE -ne 99 ]; then
        exit $CODE
    fi
    echo "device: reboot" >&2
done
