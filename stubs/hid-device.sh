#!/bin/bash
# Stand-in for a USB HID charger as Linux shows one: a hidraw device whose sysfs entry
# /sys/class/hidraw/<node>/device/uevent gives HID_NAME, HID_UNIQ and HID_ID, and whose node
# /dev/<node> delivers 64-byte input reports without a report ID, as the kernel does for a device
# without numbered reports: the pack (byte 0 unused, byte 1 the type: 10/11 data, 20 an order).
#
# usage (as root): stubs/hid-device.sh NAME SERIAL REPORTS_FILE_OR_- -- COMMAND [ARG...]
#   NAME     HID_NAME, the name of the device configuration (e.g. HIDCharger)
#   SERIAL   HID_UNIQ, the serial number
#   REPORTS  a file of reports, or - for standard input: one report a line in hex (spaces allowed,
#            "#" starts a comment), zero-padded or cut to 64 bytes and written as it is read
#   COMMAND  run in a private mount namespace where this is the only /sys/class/hidraw entry
# The node is the first free /dev/hidrawN, made a FIFO. Removing it unplugs the device; it is
# removed when this script ends. Exits with COMMAND's status.
# e.g. echo '00 10 01 01 6810' | stubs/hid-device.sh HIDCharger SN1 - -- sh -c 'head -c 64 /dev/hidraw* | xxd'

if [ $# -lt 5 ] || [ "$4" != "--" ]; then
    sed -n '7,12s/^# \{0,1\}//p' "$0" >&2
    exit 2
fi
if [ -z "$HID_DEVICE_NS" ]; then
    HID_DEVICE_NS=1 exec unshare -m --propagation private "$0" "$@"
fi
unset HID_DEVICE_NS
NAME=$1 SERIAL=$2 REPORTS=$3
shift 4

n=0
while [ -e /dev/hidraw$n ]; do n=$((n + 1)); done
NODE=hidraw$n FIFO=/dev/hidraw$n

mount -t tmpfs hidraw /sys/class/hidraw || exit 1
mkdir -p /sys/class/hidraw/$NODE/device
printf 'DRIVER=hid-generic\nHID_ID=0003:0000FFFF:00000001\nHID_NAME=%s\nHID_PHYS=stand-in\nHID_UNIQ=%s\n' \
    "$NAME" "$SERIAL" > /sys/class/hidraw/$NODE/device/uevent
mkfifo -m 600 "$FIFO" || exit 1
trap 'rm -f "$FIFO"' EXIT
trap 'exit 130' INT TERM
# Held open read-write, so the reader's open never blocks and sees no end of stream until unplug.
exec 3<>"$FIFO"
if [ "$REPORTS" = - ]; then exec 4<&0; else exec 4< "$REPORTS"; fi

"$@" 3>&- 4<&- &
PID=$!

# The reports are fed in the background, so this script ends with COMMAND.
while [ -p "$FIFO" ] && IFS= read -r LINE <&4; do
    HEX=${LINE%%#*}
    HEX=${HEX//[^0-9A-Fa-f]/}
    [ -z "$HEX" ] && continue
    HEX=$(printf '%-128s' "$HEX")
    HEX=${HEX// /0}
    printf "$(sed 's/../\\x&/g' <<< "${HEX:0:128}")" >&3
done &
FEEDER=$!

while [ -p "$FIFO" ] && kill -0 $PID 2> /dev/null; do sleep 0.2; done
# Unplugged or COMMAND gone: the reader now sees the end of the stream.
kill $FEEDER 2> /dev/null
exec 3>&-
wait $PID
