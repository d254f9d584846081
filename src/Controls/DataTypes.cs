/*
 * Declares the hit-test result kinds and the callback signatures that device-list controls use to
 * report device and channel events.
 */
using System.Windows.Forms;

using garnoTra.BLL;

namespace garnoTra.Controls
{
    /// <summary>
    /// DeviceHitTestCode
    /// </summary>
    public enum DeviceHitTestCode
    {
        Client,
        DeviceHeader,
        Channel
    }

    public delegate void DeviceChange(DeviceListItem oDli);

    public delegate void ChannelChange(DeviceListItem oDli);
    public delegate void ChannelDoubleClick(Channel oChannel);
}
