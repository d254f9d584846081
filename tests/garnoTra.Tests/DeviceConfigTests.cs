using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using garnoTra.BLL;
using garnoTra.Protocol;
using Xunit;
using Record = garnoTra.BLL.Record;

namespace garnoTra.Tests
{
    /// <summary>
    /// The shipped device configurations in src/Device, loaded by resource name as the program
    /// does, and packs of their layouts turned into the records the device appends.
    /// </summary>
    public class DeviceConfigTests
    {
        static DeviceListItemSetting Load(string sName)
        {
            DeviceListItemSetting oSetting = new DeviceListItemSetting();
            oSetting.FileName = sName;
            oSetting.CommPort = "/tmp/ttyDeviceConfigTests";
            oSetting.LoadConfig();
            return oSetting;
        }

        /// <summary>
        /// A text pack is a "$..." line split at ";" as SerialPortDevice does; a HID pack is hex
        /// bytes padded to HIDPakSize as HIDDevice copies them out of a report.
        /// </summary>
        static JSHidRecvPack Pack(DeviceConfig oConfig, string sPack)
        {
            if (sPack.StartsWith("$"))
                return new JSHidRecvPack(sPack.Split(';'), oConfig);
            byte[] bytPack = new byte[oConfig.HIDPakSize];
            string[] sBytes = sPack.Split(' ');
            for (int i = 0; i < sBytes.Length; i++)
                bytPack[i] = byte.Parse(sBytes[i], NumberStyles.HexNumber);
            return new JSHidRecvPack(bytPack, oConfig);
        }

        [Theory]
        [InlineData("SerialCharger", PortTypes.SerialPort, typeof(SerialPortDevice), 1)]
        [InlineData("HIDCharger", PortTypes.HID, typeof(HIDDevice), 2)]
        public void ConfigurationLoadsByResourceName(string sName, PortTypes ePort, Type oDeviceType, int nChannels)
        {
            DeviceConfig oConfig = DeviceConfig.FromFile("garnoTra.Device." + sName + ".xml");
            Assert.NotNull(oConfig);
            DeviceListItemSetting oSetting = Load(sName);

            Assert.Equal(ePort, oSetting.Config.PortType);
            Assert.IsType(oDeviceType, oSetting.Device);
            Assert.Equal(nChannels, oSetting.Device.Channels.Count);
            Assert.Equal(oSetting.Config.Fields.Count, oSetting.FieldStyles.Count);
            Assert.Equal(new[] { "Charge", "Discharge", "Rest" }, oSetting.Config.StatusCodes.Cast<DeviceStatus>().Select(o => o.Name));
            Assert.NotNull(Assembly.GetAssembly(typeof(DeviceConfig)).GetManifestResourceStream("garnoTra.Device." + oSetting.Config.PicPath));
        }

        /// <summary>
        /// The live record of a second pack of 4200 mV, 1500 mA, 25.3 °C on channel nChannel: Power
        /// is [0]*[1]*1000 mW and Capacity adds [1]*2000/3600 mAh per record. Neither layout
        /// carries a time stamp or an interval, so those keep 0 and the 2000 ms default. A layout
        /// without a channel column takes channel 1; a blank time stamp in a HID text line keeps its
        /// column.
        /// </summary>
        [Theory]
        [InlineData("SerialCharger", "$1;1;4200;1500;253", 1, 0, -1)]
        [InlineData("HIDCharger", "00 10 02 01 68 10 DC 05 FD 00", 2, 2, -1)]
        [InlineData("SerialCharger", "$9;1;4200;1500;253", 1, -1, -1)]
        [InlineData("HIDCharger", "$1;1;;4200;1500;253", 1, 2, 2)]
        public void PackBecomesTheRecordTheDeviceAppends(string sName, string sPack, int nChannel, int nChannelPos, int nTimeStampPos)
        {
            DeviceListItemSetting oSetting = Load(sName);
            Device oDevice = oSetting.Device;
            oSetting.Config.ChannelPos = nChannelPos;
            oSetting.Config.TimeStampPos = nTimeStampPos;

            for (int i = 0; i < 2; i++)
                oDevice.AppendRecord(new Record(Pack(oSetting.Config, sPack), oSetting.Config.FieldConfiguration));

            Record oRecord = oDevice.Channels[nChannel - 1].CurrentRecord;
            Assert.Equal(1, oRecord.Status);
            Assert.Equal(nChannel, oRecord.ChannelID);
            Assert.Equal(0, oRecord.TimeStmp);
            Assert.Equal(2000, oRecord.TimeValue);
            Assert.Equal(new[] { 4.2f, 1.5f, 25.3f, 6300f, 1.6667f }, oRecord.m_values.Select(f => (float)Math.Round(f, 4)));
        }

        /// <summary>
        /// A download's worker ends on what the reader pooled: no records announced, or an end order
        /// after 1 of 3.
        /// </summary>
        [Theory]
        [InlineData("SerialCharger", 0, 0)]
        [InlineData("HIDCharger", 0, 0)]
        [InlineData("SerialCharger", 3, 1)]
        public void DownloadWorkerEndsOnThePooledPacks(string sName, int nAnnounced, int nSent)
        {
            DeviceListItemSetting oSetting = Load(sName);
            JSPakPool oPool = new JSPakPool(nAnnounced);
            for (int i = 0; i < nSent; i++)
                oPool.Append(Pack(oSetting.Config, "$1;1;4200;1500;253"));
            Thread oWorker = new Thread(oSetting.Device is HIDDevice ? ((HIDDevice)oSetting.Device).ThreadEntryPool
                : new ParameterizedThreadStart(((SerialPortDevice)oSetting.Device).ThreadEntryPool));

            oWorker.Start(oPool);
            Thread.Sleep(100);
            oPool.EOF = true;

            Assert.True(oWorker.Join(5000));
            Assert.True(oPool.IsComplete);
        }

        /// <summary>
        /// A change of state opens a section named from the status codes; an unknown state keeps
        /// the default name. The running total carries on across sections.
        /// </summary>
        [Theory]
        [InlineData("$1;2;4000;-1000;250", "Discharge", 0.2778f)]
        [InlineData("$1;7;4000;0;250", "Monitor", 0.8333f)]
        public void StateChangeOpensNamedSection(string sLine, string sSection, float fCapacity)
        {
            DeviceListItemSetting oSetting = Load("SerialCharger");
            Device oDevice = oSetting.Device;
            oDevice.ConnectionStatus = ConnectStatus.Connected;
            oDevice.StartRecord();

            foreach (string s in new[] { "$1;1;4200;1500;253", sLine })
                oDevice.AppendRecord(new Record(Pack(oSetting.Config, s), oSetting.Config.FieldConfiguration));

            Channel oChannel = oDevice.Channels[0];
            Assert.Equal(new[] { "Charge", sSection }, oChannel.Sections.Select(o => o.Name));
            Assert.Equal(fCapacity, oChannel.Sections[1].Records[0].m_values[4], 4);
        }
    }
}
