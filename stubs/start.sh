#!/bin/bash
# Builds garnoTra and starts it with all its stand-ins (run as root, from anywhere):
#   - the printer: cupsd with a cups-pdf queue "PDF" as the default printer (PDFs in ~/PDF);
#   - the update server: stubs/update-server.sh on 127.0.0.1:8765;
#   - the serial charger: stubs/serial-charger.sh on /tmp/ttyCharger, fed from /tmp/garnotra-serial.txt;
#   - the HID charger: stubs/hid-device.sh HIDCharger SN0001, fed from /tmp/garnotra-hid.txt.
# Both feed files start as copies of stubs/serial-sample.txt and stubs/hid-sample.txt and are followed
# (tail -f): append a line to send it. The program runs on $DISPLAY, or under xvfb-run without one.
set -e
cd "$(dirname "$0")/.."
dotnet build src/garnoTra.csproj
BIN=src/bin/Debug/net48
[ -f $BIN/sysconfig.xml ] || cp stubs/sysconfig.xml $BIN/sysconfig.xml
gcc -shared -fPIC -o /tmp/ptyioctl.so stubs/ptyioctl.c -ldl

pgrep -x cupsd > /dev/null || cupsd
for i in $(seq 40); do lpstat -r | grep -qx 'scheduler is running' && break; sleep 0.5; done
lpadmin -p PDF -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd -E
lpadmin -d PDF

cp stubs/serial-sample.txt /tmp/garnotra-serial.txt
cp stubs/hid-sample.txt /tmp/garnotra-hid.txt
stubs/update-server.sh > /tmp/garnotra-update.log 2>&1 &
tail -n +1 -f /tmp/garnotra-serial.txt | stubs/serial-charger.sh /tmp/ttyCharger &
trap 'kill 0' EXIT

RUN=
[ -n "$DISPLAY" ] || RUN="xvfb-run -a"
stubs/hid-device.sh HIDCharger SN0001 <(tail -n +1 -f /tmp/garnotra-hid.txt) -- \
    env LD_PRELOAD=/tmp/ptyioctl.so MONO_IOMAP=all $RUN mono $BIN/garnoTra.exe
