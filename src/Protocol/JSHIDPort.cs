using System;

namespace garnoTra.Protocol
{
    /// <summary>
    /// One attached HID device as the hidraw uevent describes it. Saved inside sysconfig.xml as a
    /// device's HIDInfo, so it keeps public fields only.
    /// </summary>
    public class JSHIDPort
    {
        /// <summary>
        /// HID_UNIQ; JSHID.Open looks the device up by this alone.
        /// </summary>
        public string SerialNumber = string.Empty;
        /// <summary>
        /// HID_NAME, which is also the name of the device's configuration file.
        /// </summary>
        public string DeviceName = string.Empty;
        /// <summary>
        /// HID_ID, bus:vendor:product.
        /// </summary>
        public string DeviceDesc = string.Empty;

        public override string ToString()
        {
            return string.Format("{0}  S/N:{1}", DeviceName, SerialNumber);
        }
    }
}
