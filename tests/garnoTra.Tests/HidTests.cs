using System;
using System.Collections.Generic;
using System.IO;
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
        string m_sRoot = Path.Combine(Path.GetTempPath(), "hidtests-" + Guid.NewGuid().ToString("N"));

        public HidTests()
        {
            JSHID.m_sSysRoot = Path.Combine(m_sRoot, "sys");
            JSHID.m_sDevRoot = Path.Combine(m_sRoot, "dev");
            Directory.CreateDirectory(JSHID.m_sDevRoot);
        }

        public void Dispose()
        {
            JSHID.m_sSysRoot = "/sys/class/hidraw";
            JSHID.m_sDevRoot = "/dev";
            Directory.Delete(m_sRoot, true);
        }

        void AddEntry(string sNode, string sUevent, byte[] bytNode)
        {
            string sDir = Path.Combine(JSHID.m_sSysRoot, sNode, "device");
            Directory.CreateDirectory(sDir);
            File.WriteAllText(Path.Combine(sDir, "uevent"), sUevent);
            if (bytNode != null)
                File.WriteAllBytes(Path.Combine(JSHID.m_sDevRoot, sNode), bytNode);
        }

        /// <summary>
        /// A live pack of the shipped HID charger: channel 2, state 1, 4200 mV, -500 mA, 25.3 °C.
        /// </summary>
        static byte[] LiveReport()
        {
            byte[] bytReport = new byte[65];
            byte[] bytPack = { 0x00, 0x10, 2, 1, 0x68, 0x10, 0x0C, 0xFE, 0xFD, 0x00 };
            Buffer.BlockCopy(bytPack, 0, bytReport, 1, bytPack.Length);
            return bytReport;
        }

        DeviceListItemSetting StartCharger(List<Record> lstRecords)
        {
            AddEntry("hidraw3", "HID_NAME=HIDCharger\nHID_UNIQ=SN42\n", LiveReport());
            DeviceListItemSetting oSetting = new DeviceListItemSetting();
            oSetting.FileName = "HIDCharger";
            oSetting.HIDInfo = JSHID.GetHIDPorts()[0];
            oSetting.LoadConfig();
            oSetting.Device.OnDataArrival += (sender, e) => lstRecords.Add(e.m_Record);
            oSetting.Device.StartMonitor();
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
            Assert.Same(oRecord, oSetting.Device.Channels[1].CurrentRecord);
        }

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

        [Fact]
        public void GetHIDPortsReadsEveryUevent()
        {
            Assert.Empty(JSHID.GetHIDPorts());

            AddEntry("hidraw0", "DRIVER=hid-generic\nHID_ID=0003:0000FFFF:00000001\nHID_NAME=HIDCharger\nHID_UNIQ=A1=B\n", null);
            AddEntry("hidraw1", "HID_NAME=Other\n", null);
            List<JSHIDPort> lstPorts = JSHID.GetHIDPorts();
            lstPorts.Sort((a, b) => a.DeviceName.CompareTo(b.DeviceName));

            Assert.Equal(2, lstPorts.Count);
            Assert.Equal("HIDCharger", lstPorts[0].DeviceName);
            Assert.Equal("A1=B", lstPorts[0].SerialNumber);
            Assert.Equal("0003:0000FFFF:00000001", lstPorts[0].DeviceDesc);
            Assert.Equal("Other", lstPorts[1].DeviceName);
            Assert.Equal(string.Empty, lstPorts[1].SerialNumber);
        }

        [Theory]
        [InlineData("SN42", true)]
        [InlineData("SN7", false)]
        [InlineData("SN9", false)]
        public void OpenFindsTheNodeBySerialNumber(string sSerial, bool bOpen)
        {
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
