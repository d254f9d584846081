/*
 * Tests drive JSHID against a throwaway hidraw tree under the temp folder instead of the system
 * paths. The constructor points JSHID's static sys and dev roots at that tree, and Dispose puts
 * the system paths back and deletes the tree. AddEntry writes a uevent file and, optionally, the
 * node's bytes. StartCharger builds a device setting from the first port listed, starts monitoring
 * and waits for the first record. Deleting the node file is how a test unplugs the charger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using garnoTra.BLL;
using garnoTra.Protocol;
using Xunit;
using Record = garnoTra.BLL.Record;

namespace garnoTra.Tests
{
    /// <summary>
    /// JSHID on a hidraw tree of its own: sys/&lt;node&gt;/device/uevent and dev/&lt;node&gt;.
    /// </summary>
    public class HidTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own GUID-named folder.
        /// </summary>
        string m_sRoot = Path.Combine(Path.GetTempPath(), "hidtests-" + Guid.NewGuid().ToString("N"));

        public HidTests()
        {
            // The roots are static, so this redirects every JSHID in the process until Dispose
            // restores them.
            JSHID.m_sSysRoot = Path.Combine(m_sRoot, "sys");
            JSHID.m_sDevRoot = Path.Combine(m_sRoot, "dev");
            // Only the dev root is made here; the sys folders come from AddEntry.
            Directory.CreateDirectory(JSHID.m_sDevRoot);
        }

        public void Dispose()
        {
            // These are the system hidraw locations.
            JSHID.m_sSysRoot = "/sys/class/hidraw";
            JSHID.m_sDevRoot = "/dev";
            Directory.Delete(m_sRoot, true);
        }

        void AddEntry(string sNode, string sUevent, byte[] bytNode)
        {
            string sDir = Path.Combine(JSHID.m_sSysRoot, sNode, "device");
            Directory.CreateDirectory(sDir);
            File.WriteAllText(Path.Combine(sDir, "uevent"), sUevent);
            // With null there is no dev node, so the port is listed from its uevent but has
            // nothing to open.
            if (bytNode != null)
                File.WriteAllBytes(Path.Combine(JSHID.m_sDevRoot, sNode), bytNode);
        }

        /// <summary>
        /// A pack of the shipped HID charger as hidraw gives it, 64 bytes and no report ID.
        /// </summary>
        static byte[] Report(params byte[] bytPack)
        {
            // The pack fills the front of the 64-byte report and the rest stays zero.
            byte[] bytReport = new byte[64];
            Buffer.BlockCopy(bytPack, 0, bytReport, 0, bytPack.Length);
            return bytReport;
        }

        /// <summary>
        /// A live pack: channel 2, state 1, 4200 mV, -500 mA, 25.3 °C.
        /// </summary>
        static byte[] LiveReport()
        {
            // Fields are little-endian: 0x1068 is 4200 mV, 0xFE0C read as a signed short is -500
            // mA, and 0x00FD is 253 tenths of a degree.
            return Report(0x00, 0x10, 2, 1, 0x68, 0x10, 0x0C, 0xFE, 0xFD, 0x00);
        }

        DeviceListItemSetting StartCharger(List<Record> lstRecords)
        {
            AddEntry("hidraw3", "HID_NAME=HIDCharger\nHID_UNIQ=SN42\n", LiveReport());
            DeviceListItemSetting oSetting = new DeviceListItemSetting();
            oSetting.FileName = "HIDCharger";
            // Index 0 relies on hidraw3 being the only entry in this tree.
            oSetting.HIDInfo = JSHID.GetHIDPorts()[0];
            oSetting.LoadConfig();
            oSetting.Device.OnDataArrival += (sender, e) => lstRecords.Add(e.m_Record);
            oSetting.Device.StartMonitor();
            // Records arrive asynchronously, so the test waits up to 5 s for the first one.
            Assert.True(SpinWait.SpinUntil(() => lstRecords.Count > 0, 5000));
            return oSetting;
        }

        [Fact]
        public void ReportReadThroughJSHIDBecomesTheDevicesRecord()
        {
            List<Record> lstRecords = new List<Record>();
            DeviceListItemSetting oSetting = StartCharger(lstRecords);
            oSetting.Device.EJect();

            Record oRecord = lstRecords[0];
            Assert.Equal(2, oRecord.ChannelID);
            Assert.Equal(1, oRecord.Status);
            Assert.Equal(4.2, oRecord.m_values[0], 3);
            Assert.Equal(-0.5, oRecord.m_values[1], 3);
            Assert.Equal(25.3, oRecord.m_values[2], 3);
            // Channel 2's record is held by Channels[1].
            Assert.Same(oRecord, oSetting.Device.Channels[1].CurrentRecord);
        }

        /// <summary>
        /// Losing the node while only monitoring gives NotConnected, but while recording it gives
        /// ConnectionError.
        /// </summary>
        [Theory]
        [InlineData(false, ConnectStatus.NotConnected)]
        [InlineData(true, ConnectStatus.ConnectionError)]
        public void RemovingTheNodeDisconnects(bool bRecording, ConnectStatus eAfter)
        {
            List<Record> lstRecords = new List<Record>();
            Device oDevice = StartCharger(lstRecords).Device;
            if (bRecording)
                oDevice.StartRecord();

            File.Delete(Path.Combine(JSHID.m_sDevRoot, "hidraw3"));

            Assert.True(SpinWait.SpinUntil(() => oDevice.ConnectionStatus == eAfter, 5000));
            oDevice.EJect();
        }

        /// <summary>
        /// A download while recording: order 0x20 0x20 for 4 records at 2 s, two charge packs 0x11, a
        /// new-section order 0x20 0x22, two discharge packs, order 0x20 0x21. Unplugged after the
        /// charge packs, the download ends.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DownloadFillsTheSectionsSentWithProgress(bool bUnplug)
        {
            Device oDevice = StartCharger(new List<Record>()).Device;
            int nPercent = 0;
            // Keeps the highest Percent seen by any progress event; the test expects 100 even when
            // unplugged.
            oDevice.onBatchProgress += (sender, e) => nPercent = Math.Max(nPercent, oDevice.Percent);
            oDevice.StartRecord();

            // Appending feeds these reports after the live pack the monitor has already read.
            using (FileStream oNode = new FileStream(Path.Combine(JSHID.m_sDevRoot, "hidraw3"), FileMode.Append))
            {
                // 0xD0 0x07 is 2000 ms. The charge packs carry 0x1010 and 0x1020 mV (4112, 4128),
                // and the discharge packs 0x1030 and 0x1040 mV at 0xFC18, which is -1000 mA.
                // Taking 3 sends only the start order and the two charge packs.
                foreach (byte[] bytReport in new[] { Report(0x00, 0x20, 0x20, 4, 0, 0, 0, 0xD0, 0x07, 0, 0),
                    Report(0x00, 0x11, 1, 1, 0x10, 0x10, 0xF4, 0x01, 0xFD, 0x00), Report(0x00, 0x11, 1, 1, 0x20, 0x10, 0xF4, 0x01, 0xFD, 0x00),
                    Report(0x00, 0x20, 0x22, 0xD0, 0x07, 0, 0),
                    Report(0x00, 0x11, 1, 2, 0x30, 0x10, 0x18, 0xFC, 0xFD, 0x00), Report(0x00, 0x11, 1, 2, 0x40, 0x10, 0x18, 0xFC, 0xFD, 0x00),
                    Report(0x00, 0x20, 0x21) }.Take(bUnplug ? 3 : 7))
                    oNode.Write(bytReport, 0, bytReport.Length);
            }
            if (bUnplug)
            {
                // Waits until the start order is taken, so the unplug hits a download in progress.
                Assert.True(SpinWait.SpinUntil(() => oDevice.Mode == DeviceModes.BatchBegin, 5000));
                File.Delete(Path.Combine(JSHID.m_sDevRoot, "hidraw3"));
            }

            // Both runs must reach BatchEnd: one through the end order, the other through losing
            // the node.
            Assert.True(SpinWait.SpinUntil(() => oDevice.Mode == DeviceModes.BatchEnd, 10000));
            oDevice.EJect();
            Assert.Equal(100, nPercent);
            if (bUnplug)
                return;
            // The download packs name channel 1, so their sections land on Channels[0].
            Channel oChannel = oDevice.Channels[0];
            Assert.Equal(new[] { "Charge", "Discharge" }, oChannel.Sections.Select(o => o.Name));
            Assert.Equal(new[] { 4.112, 4.128 }, oChannel.Sections[0].Records.Select(o => Math.Round(o.m_values[0], 3)));
            Assert.Equal(new[] { 4.144, 4.16 }, oChannel.Sections[1].Records.Select(o => Math.Round(o.m_values[0], 3)));
            // The second discharge pack's -1000 mA reads as -1 A.
            Assert.Equal(-1, oChannel.Sections[1].Records[1].m_values[1], 3);
        }

        [Theory]
        [InlineData("SN42", true)]
        [InlineData("SN7", false)]
        [InlineData("SN9", false)]
        public void OpenFindsTheNodeBySerialNumber(string sSerial, bool bOpen)
        {
            // hidraw4 has a uevent but no dev node, so SN9 matches a serial yet cannot open, and
            // SN7 matches nothing.
            AddEntry("hidraw3", "HID_UNIQ=SN42\n", LiveReport());
            AddEntry("hidraw4", "HID_UNIQ=SN9\n", null);
            JSHIDPort oPort = new JSHIDPort();
            oPort.SerialNumber = sSerial;
            JSHID oHID = new JSHID(oPort);

            Assert.Equal(bOpen, oHID.Open());
            Assert.Equal(bOpen, oHID.IsOpen);
            oHID.Close();
        }
    }
}
