using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using garnoTra.BLL;
using garnoTra.Controls;
using garnoTra.Protocol;
using Xunit;
using Record = garnoTra.BLL.Record;

namespace garnoTra.Tests
{
    /// <summary>
    /// The main window's jobs, through the methods its menu items and device events call. They
    /// set the JSHID roots and show a window, so they run alone.
    /// </summary>
    [CollectionDefinition("FormMain", DisableParallelization = true), Collection("FormMain")]
    public class FormMainTests : IDisposable
    {
        string m_sRoot = Path.Combine(Path.GetTempPath(), "formmaintests-" + Guid.NewGuid().ToString("N"));
        string m_sConfigFile;
        SysConfig m_Config = new SysConfig { AutocheckUpdate = false };
        FormMain m_Form;

        public FormMainTests()
        {
            Directory.CreateDirectory(m_sRoot);
            m_sConfigFile = Path.Combine(m_sRoot, "sysconfig.xml");
        }

        public void Dispose()
        {
            JSHID.m_sSysRoot = "/sys/class/hidraw";
            JSHID.m_sDevRoot = "/dev";
            Directory.Delete(m_sRoot, true);
        }

        /// <summary>
        /// The window over the shipped serial charger (on a missing port) with sections of 2 and 1
        /// records.
        /// </summary>
        Device StartWithSerialCharger()
        {
            DeviceListItemSetting oSet = new DeviceListItemSetting { FileName = "SerialCharger", CommPort = Path.Combine(m_sRoot, "tty") };
            oSet.LoadConfig();
            m_Config.DeviceSets.Add(oSet);
            Channel oChannel = oSet.Device.Channels[0];
            foreach (int nSize in new[] { 2, 1 })
            {
                oChannel.AppendSection(new Section(oChannel));
                for (int i = 0; i < nSize; i++)
                    oChannel.AppendRecord(new Record { m_values = new float[5] });
            }
            m_Form = new FormMain(m_Config, m_sConfigFile);
            return oSet.Device;
        }

        T Get<T>(string sField)
        {
            return (T)typeof(FormMain).GetField(sField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Form);
        }

        /// <summary>
        /// What the chart, field list, record table and section list show.
        /// </summary>
        void AssertShown(Channel oChannel, Section oSection)
        {
            ComboBox cbSections = Get<ComboBox>("m_cbSections");
            Assert.Same(oChannel, Get<DeviceLogChart>("m_Chart").Channel);
            Assert.Same(oChannel.Document, Get<FieldListView>("m_FieldList").Document);
            Assert.Same(oChannel, Get<RecordListView>("m_RecordList").Channel);
            Assert.Equal(oChannel.Sections, cbSections.Items.Cast<Section>());
            Assert.Same(oSection, cbSections.SelectedItem);
            Assert.Same(oSection, Get<DeviceLogChart>("m_Chart").Section);
            Assert.Same(oSection, Get<RecordListView>("m_RecordList").Section);
        }

        [Fact]
        public void ViewsFollowTheChannelItsSectionsAndItsDevice()
        {
            Device oDevice = StartWithSerialCharger();
            Channel oChannel = oDevice.Channels[0];
            RecordListView oRecords = Get<RecordListView>("m_RecordList");

            m_Form.ShowChannel(oChannel);
            AssertShown(oChannel, oChannel.Sections[1]);
            Assert.Single(oRecords.Items);
            Get<ComboBox>("m_cbSections").SelectedIndex = 0;
            AssertShown(oChannel, oChannel.Sections[0]);
            Assert.Equal(2, oRecords.Items.Count);
            Get<CheckBox>("m_chkAllSections").Checked = true;
            Assert.True(Get<DeviceLogChart>("m_Chart").IsAllSections);
            Assert.Equal(3, oRecords.Items.Count);
            Get<CheckBox>("m_chkAllSections").Checked = false;
            oChannel.AppendSection(new Section(oChannel));
            AssertShown(oChannel, oChannel.Sections[2]);

            oDevice.ResetDocument();
            oChannel = oDevice.Channels[0];
            AssertShown(oChannel, null);
            // A download adds sections unseen; its end lists them.
            oChannel.Sections.Add(new Section(oChannel));
            oDevice.Mode = DeviceModes.BatchEnd;
            AssertShown(oChannel, oChannel.Sections[0]);
            oChannel.Document.Reset();
            AssertShown(oChannel, null);
        }

        [Fact]
        public void OpenRecordingShowsItsFirstChannelOrSaysWhyNot()
        {
            string sFile = Path.Combine(m_sRoot, "saved.jsd");
            StartWithSerialCharger().Document.Save(sFile);
            string sOther = Path.Combine(m_sRoot, "other.jsd");
            File.WriteAllText(sOther, "not a recording");

            Assert.Null(m_Form.OpenRecording(sFile));
            Channel oOpened = Get<RecordListView>("m_RecordList").Channel;
            Assert.Equal(sFile, oOpened.Document.FileName);
            AssertShown(oOpened, oOpened.Sections[1]);

            Assert.Equal(sOther + " is not a recording that can be opened (InvalidFormat).", m_Form.OpenRecording(sOther));
            AssertShown(oOpened, oOpened.Sections[1]);
        }

        [Fact]
        public void NewlyAttachedHidDeviceIsOfferedAndAdded()
        {
            JSHID.m_sSysRoot = Path.Combine(m_sRoot, "sys");
            JSHID.m_sDevRoot = Path.Combine(m_sRoot, "dev");
            foreach (string sSerial in new[] { "SN1", "SN2" })
            {
                string sDir = Path.Combine(JSHID.m_sSysRoot, "hidraw" + sSerial, "device");
                Directory.CreateDirectory(sDir);
                File.WriteAllText(Path.Combine(sDir, "uevent"), "HID_NAME=HIDCharger\nHID_UNIQ=" + sSerial + "\n");
            }
            m_Config.DeviceSets.Add(new DeviceListItemSetting { HIDInfo = new JSHIDPort { SerialNumber = "SN1" } });
            m_Form = new FormMain(m_Config, m_sConfigFile);

            List<JSHIDPort> lstPorts = m_Form.GetNewlyPorts();
            Assert.Equal("SN2", Assert.Single(lstPorts).SerialNumber);
            m_Form.AddDevices(lstPorts);
            Device oDevice = m_Config.DeviceSets[1].Device;
            oDevice.EJect();
            // Its monitor reads the sysfs tree that Dispose deletes.
            ((Thread)typeof(Device).GetField("m_threadScan", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oDevice)).Join();

            Assert.Equal("HIDCharger", m_Config.DeviceSets[1].FileName);
            Assert.Same(lstPorts[0], m_Config.DeviceSets[1].HIDInfo);
            Assert.Same(oDevice, Assert.Single(Get<DeviceListCtrl>("m_DeviceList").Items.Cast<DeviceListItem>()).Device);
            // The first device in the list is selected and its channel shown.
            Assert.Same(oDevice.Channels[0], Get<RecordListView>("m_RecordList").Channel);
        }

        /// <summary>
        /// The UpdateUrl of App.config serves a version nStep majors from the program's; or nothing.
        /// </summary>
        [Theory]
        [InlineData(1, false, "Version {0} of 2026-12-01 is available.\r\nFixes.\r\nhttp://127.0.0.1/new.zip")]
        [InlineData(0, true, "The program is up to date.")]
        [InlineData(-1, true, "The program is up to date.")]
        [InlineData(0, false, null)]
        [InlineData(null, true, "The update check failed: Network")]
        public void UpdateCheckReportsTheServedVersion(int? nStep, bool bFromMenu, string sExpected)
        {
            Version oOwn = typeof(FormMain).Assembly.GetName().Version;
            string sVersion = new Version(oOwn.Major + nStep.GetValueOrDefault(), oOwn.Minor, oOwn.Build, oOwn.Revision).ToString();
            byte[] bytFile = Encoding.UTF8.GetBytes("<HardWareVersionFile><LatestVersion><Version>" + sVersion
                + "</Version><Date>2026-12-01</Date><FilePath>http://127.0.0.1/new.zip</FilePath><ChangeLog>Fixes.</ChangeLog></LatestVersion></HardWareVersionFile>");
            HttpListener oListener = new HttpListener();
            oListener.Prefixes.Add("http://127.0.0.1:28765/");
            if (nStep.HasValue)
            {
                oListener.Start();
                Task.Run(() =>
                {
                    HttpListenerContext oContext = oListener.GetContext();
                    oContext.Response.OutputStream.Write(bytFile, 0, bytFile.Length);
                    oContext.Response.Close();
                });
            }
            m_Form = new FormMain(m_Config, m_sConfigFile);

            string sMessage = m_Form.CheckForUpdate(bFromMenu);
            oListener.Close();
            Assert.Equal(sExpected == null ? null : string.Format(sExpected, sVersion), sMessage);
        }

        [Fact]
        public void ClosingEjectsDevicesAndSavesTheSettings()
        {
            m_Config.MainWindowPos = new Rectangle(10, 20, 900, 600);
            Device oDevice = StartWithSerialCharger();
            m_Form.Show();
            Assert.Equal(new Rectangle(10, 20, 900, 600), m_Form.Bounds);
            m_Form.Bounds = new Rectangle(30, 40, 1000, 700);
            Rectangle rcClosed = m_Form.Bounds;

            m_Form.Close();

            Assert.True(oDevice.EJected);
            SysConfig oSaved = SysConfig.LoadFromFile(m_sConfigFile);
            Assert.Equal(rcClosed, oSaved.MainWindowPos);
            DeviceListItemSetting oSet = Assert.Single(oSaved.DeviceSets.Cast<DeviceListItemSetting>());
            Assert.Equal("SerialCharger", oSet.FileName);
            Assert.Equal(5, oSet.FieldStyles.Count);
        }
    }
}
