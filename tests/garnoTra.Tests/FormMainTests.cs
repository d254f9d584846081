/*
 * Drives FormMain through the methods its menus and device events call, and reads its private
 * controls and the dialogs' private fields by name to check what they show. The tests cover these
 * views following the shown channel and section, CSV export, print preview, field styling, device
 * list selection, opening recordings, adding HID devices, the update check and closing. Each test
 * class instance has its own temporary root that holds the settings file and any other files.
 * Dispose deletes that root and restores the static JSHID roots that the HID test redirects.
 * StartWithSerialCharger builds the usual device and form, so it runs before any Get call on the
 * form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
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
using garnoTra.Dialogs;
using garnoTra.Graph;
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
        /// <summary>
        /// A GUID per instance keeps each test's settings, recordings and fake sysfs tree apart.
        /// </summary>
        string m_sRoot = Path.Combine(Path.GetTempPath(), "formmaintests-" + Guid.NewGuid().ToString("N"));
        string m_sConfigFile;
        /// <summary>
        /// Only UpdateCheckReportsTheServedVersion checks for updates, and it calls CheckForUpdate
        /// itself.
        /// </summary>
        SysConfig m_Config = new SysConfig { AutocheckUpdate = false };
        FormMain m_Form;

        public FormMainTests()
        {
            Directory.CreateDirectory(m_sRoot);
            m_sConfigFile = Path.Combine(m_sRoot, "sysconfig.xml");
        }

        public void Dispose()
        {
            // JSHID's roots are static and shared by every test, so they go back to the system
            // paths whether or not the HID test changed them; the collection runs these tests one
            // at a time so none reads them while they are redirected.
            JSHID.m_sSysRoot = "/sys/class/hidraw";
            JSHID.m_sDevRoot = "/dev";
            // A recursive delete is needed because tests leave files and, in the HID test, a
            // directory tree under the root.
            Directory.Delete(m_sRoot, true);
        }

        /// <summary>
        /// The window over the shipped serial charger (on a missing port) with sections of 2 and 1
        /// records.
        /// </summary>
        Device StartWithSerialCharger()
        {
            // CommPort names a path under the temporary root with no file behind it.
            DeviceListItemSetting oSet = new DeviceListItemSetting { FileName = "SerialCharger", CommPort = Path.Combine(m_sRoot, "tty") };
            // Channels are taken from oSet.Device only after LoadConfig has run.
            oSet.LoadConfig();
            m_Config.DeviceSets.Add(oSet);
            Channel oChannel = oSet.Device.Channels[0];
            // AppendRecord fills the section appended last, so Sections[0] gets 2 records and
            // Sections[1] gets 1, as the record counts in the first test show.
            foreach (int nSize in new[] { 2, 1 })
            {
                oChannel.AppendSection(new Section(oChannel));
                // Five values per record match the serial charger's five fields: Voltage, Current,
                // Temperature, Power and Capacity.
                for (int i = 0; i < nSize; i++)
                    oChannel.AppendRecord(new Record { m_values = new float[5] });
            }
            // The form is built after the device set is added to the configuration it receives.
            m_Form = new FormMain(m_Config, m_sConfigFile);
            return oSet.Device;
        }

        T Get<T>(string sField)
        {
            return Get<T>(m_Form, sField);
        }

        static T Get<T>(object oOwner, string sField)
        {
            // GetField returns null for a name that is not a private instance field, and the call
            // then throws NullReferenceException, so a renamed control fails the test at run time.
            return (T)oOwner.GetType().GetField(sField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oOwner);
        }

        /// <summary>
        /// What the chart, field list, record table and section list show.
        /// </summary>
        void AssertShown(Channel oChannel, Section oSection)
        {
            // A null oSection means that no section is selected in the list, chart or table.
            ComboBox cbSections = Get<ComboBox>("m_cbSections");
            Assert.Same(oChannel, Get<DeviceLogChart>("m_Chart").Channel);
            Assert.Same(oChannel.Document, Get<FieldListView>("m_FieldList").Document);
            Assert.Same(oChannel, Get<RecordListView>("m_RecordList").Channel);
            // The section list must hold exactly the channel's sections in the same order.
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

            // ShowChannel selects the last section, Sections[1], which holds the one record.
            m_Form.ShowChannel(oChannel);
            AssertShown(oChannel, oChannel.Sections[1]);
            Assert.Single(oRecords.Items);
            // Choosing the first entry moves the chart and table to Sections[0] with its 2
            // records.
            Get<ComboBox>("m_cbSections").SelectedIndex = 0;
            AssertShown(oChannel, oChannel.Sections[0]);
            Assert.Equal(2, oRecords.Items.Count);
            // With all sections shown, the table lists 2 + 1 = 3 records.
            Get<CheckBox>("m_chkAllSections").Checked = true;
            Assert.True(Get<DeviceLogChart>("m_Chart").IsAllSections);
            Assert.Equal(3, oRecords.Items.Count);
            // Clearing the table's section while all sections are shown keeps all 3 rows.
            oRecords.Section = null;
            Assert.Equal(3, oRecords.Items.Count);
            Get<CheckBox>("m_chkAllSections").Checked = false;
            // A section appended while the channel is shown becomes the selected one.
            oChannel.AppendSection(new Section(oChannel));
            AssertShown(oChannel, oChannel.Sections[2]);
            // A table let go of its channel takes no more records of its section.
            oRecords.Channel = null;
            oChannel.AppendRecord(new Record { m_values = new float[5] });

            // ResetDocument gives the device a new first channel, which the form shows with no
            // section selected.
            oDevice.ResetDocument();
            oChannel = oDevice.Channels[0];
            AssertShown(oChannel, null);
            // A download adds sections unseen; its end lists them.
            oChannel.Sections.Add(new Section(oChannel));
            // Entering BatchEnd makes the form list the section that was added directly to
            // Sections and select it.
            oDevice.Mode = DeviceModes.BatchEnd;
            AssertShown(oChannel, oChannel.Sections[0]);
            // A reset document leaves the list empty and nothing selected.
            oChannel.Document.Reset();
            AssertShown(oChannel, null);
            // Records after a reset open a new, listed section.
            oChannel.AppendRecord(new Record { m_values = new float[5] });
            // After the second reset, the appended record opens exactly one listed section.
            oChannel.Document.Reset();
            oChannel.AppendRecord(new Record { m_values = new float[5] });
            AssertShown(oChannel, Assert.Single(oChannel.Sections));
        }

        /// <summary>
        /// A channel without sections, as before recording or during a download: All sections, the
        /// chart's keys and print preview do no harm. The preview of channel 2 prints channel 1's
        /// first section, since channel 2's sections are not channel 1's.
        /// </summary>
        [Fact]
        public void ChannelWithoutSectionsTakesAllSectionsKeysAndPrintPreview()
        {
            // No port is set for the HID charger, and its second channel (index 1) starts with no
            // sections.
            DeviceListItemSetting oSet = new DeviceListItemSetting { FileName = "HIDCharger" };
            oSet.LoadConfig();
            m_Config.DeviceSets.Add(oSet);
            m_Form = new FormMain(m_Config, m_sConfigFile);
            Channel oChannel = oSet.Device.Channels[1];
            m_Form.ShowChannel(oChannel);

            Get<CheckBox>("m_chkAllSections").Checked = true;
            AssertShown(oChannel, null);
            // OnKeyDown is protected, so it is invoked by name; Right, Left and Delete must not
            // throw when there is no section.
            foreach (Keys eKey in new[] { Keys.Right, Keys.Left, Keys.Delete })
                typeof(DeviceLogChart).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Get<DeviceLogChart>("m_Chart"), new object[] { new KeyEventArgs(eKey) });
            // With no section to print, CreatePrintPreview returns null instead of a dialog.
            Assert.Null(m_Form.CreatePrintPreview());

            // Channel 0 gets one section and channel 1 gets two, the last of which is shown.
            oSet.Device.Channels[0].AppendSection(new Section(oSet.Device.Channels[0]));
            oChannel.AppendSection(new Section(oChannel));
            oChannel.AppendSection(new Section(oChannel));
            AssertShown(oChannel, oChannel.Sections[1]);
            using (DlgPrintPreview oDlg = m_Form.CreatePrintPreview())
                Assert.Equal(0, oDlg.CurrentSectionID);
        }

        [Fact]
        public void CsvExportOfTheRecordTableHoldsTheShownSection()
        {
            Channel oChannel = StartWithSerialCharger().Channels[0];
            // The second record of section 0 gets values: 59.996 s prints as 0:01:00, Voltage 4.2
            // as 4.200, Temperature 25.3 keeps one decimal, and Power 6300 and Capacity 1.6667
            // print with none, 6300 and 2; the all-zero first record gives
            // 0:00:00,0.000,0.000,0.0,0,0.
            oChannel.Sections[0].Records[1].m_values = new float[] { 4.2f, 1.5f, 25.3f, 6300f, 1.6667f };
            oChannel.Sections[0].Records[1].AbstractTime = 59.996f;
            m_Form.ShowChannel(oChannel);
            // ShowChannel picks the last section, so the first is chosen here before the export.
            Get<ComboBox>("m_cbSections").SelectedIndex = 0;
            string sFile = Path.Combine(m_sRoot, "records.csv");

            Assert.True(ListViewToCsv.ExportToCsv(Get<RecordListView>("m_RecordList"), sFile));

            Assert.Equal(new[] { "Time,Voltage,Current,Temperature,Power,Capacity", "0:00:00,0.000,0.000,0.0,0,0",
                "0:01:00,4.200,1.500,25.3,6300,2" }, File.ReadAllLines(sFile));
        }

        /// <summary>
        /// The preview of the shown section lays out its page: header, graph and a table without
        /// the hidden Current, whose values stay under their headers.
        /// </summary>
        [Fact]
        public void PrintPreviewLaysOutTheShownSectionWithTheShownFields()
        {
            Channel oChannel = StartWithSerialCharger().Channels[0];
            oChannel.Sections[1].Records[0].m_values = new float[] { 4.2f, 1.5f, 25.3f, 6300f, 1.6667f };
            // Fields[1] is Current; hiding it must drop its column from the printed table.
            oChannel.Document.Fields[1].Style.IsShow = false;
            m_Form.ShowChannel(oChannel);

            using (DlgPrintPreview oDlg = m_Form.CreatePrintPreview())
            {
                oDlg.Show();
                PrintDocument oDoc = Get<PrintDocument>(oDlg, "printDocument1");
                PreviewPrintController oController = new PreviewPrintController();
                // PreviewPrintController renders pages into memory, so Print does not reach a
                // printer and the pages can be counted.
                oDoc.PrintController = oController;
                oDoc.Print();

                Assert.Single(oController.GetPreviewPageInfo());
                // The print section at index 1 is the one whose record table is checked.
                ListView oTable = Get<ListView>(Get<List<PrintSection>>(oDlg, "m_lstPrintSections")[1], "m_recordListView");
                Assert.Equal(new[] { "Time", "Voltage", "Temperature", "Power", "Capacity" }, oTable.Columns.Cast<ColumnHeader>().Select(o => o.Text));
                // Current's 1.500 is gone and 25.3 sits under Temperature, so each value stays
                // aligned with its header.
                Assert.Equal(new[] { "0:00:00", "4.200", "25.3", "6300", "2" }, oTable.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(o => o.Text));

                // The 150% zoom in a culture with a decimal comma.
                CultureInfo oCulture = Thread.CurrentThread.CurrentCulture;
                // de-DE uses a decimal comma; the zoom item must still give 1.5, and the finally
                // block restores the culture so later code runs under the original one.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try { Get<ToolStripMenuItem>(oDlg, "mruZoom150").PerformClick(); }
                finally { Thread.CurrentThread.CurrentCulture = oCulture; }
                Assert.Equal(1.5, Get<PrintPreviewControl>(oDlg, "printPreviewControl1").Zoom);
            }
            // The closed preview's tables take no more records from the device's thread.
            Task oAppend = Task.Run(() => oChannel.AppendRecord(new Record { m_values = new float[5] }));
            while (!oAppend.IsCompleted)
                Application.DoEvents();
            Assert.Null(oAppend.Exception);
        }

        /// <summary>
        /// A field's check box hides and shows its ruler at once. Its style dialog, answered while
        /// it shows, applies colour, width and visibility on OK and leaves the style on Cancel.
        /// </summary>
        [Fact]
        public void FieldListShowsHidesAndStylesTheFieldsCurve()
        {
            Channel oChannel = StartWithSerialCharger().Channels[0];
            // The form is shown so that the list items have real bounds for the double-click
            // point.
            m_Form.Show();
            m_Form.ShowChannel(oChannel);
            FieldListView oFields = Get<FieldListView>("m_FieldList");
            // The rulers are reached through the chart's private m_Graph and its m_Rulers list.
            List<Ruler> lstRulers = Get<List<Ruler>>(Get<JsGraph>(Get<DeviceLogChart>("m_Chart"), "m_Graph"), "m_Rulers");
            Ruler oCurrent = lstRulers.Single(o => o.m_Field.Name == "Current");

            // Items[1] is the Current field.
            oFields.Items[1].Checked = false;
            Assert.False(oCurrent.Visible);
            oFields.Items[1].Checked = true;
            Assert.True(oCurrent.Visible);

            FieldStyle oStyle = oChannel.Document.Fields[1].Style;
            int nChanged = 0;
            oFields.OnFieldStyleChanged += (sender, e) => nChanged++;
            // OK changes the style, then Cancel must leave it as OK left it, so the same
            // assertions hold after both rounds and nChanged stays at 1.
            foreach (DialogResult eResult in new[] { DialogResult.OK, DialogResult.Cancel })
            {
                // The style dialog is modal, so the double-click call blocks until it closes; this
                // timer ticks every 50 ms on the dialog's message loop, fills in the first open
                // DlgFieldStyle and sets DialogResult, which closes it.
                System.Windows.Forms.Timer oTimer = new System.Windows.Forms.Timer { Interval = 50 };
                oTimer.Tick += (sender, e) =>
                {
                    DlgFieldStyle oDlg = Application.OpenForms.OfType<DlgFieldStyle>().FirstOrDefault();
                    if (oDlg == null)
                        return;
                    oTimer.Stop();
                    Get<CheckBox>(oDlg, "chkVisible").Checked = !oStyle.IsShow;
                    oDlg.GetType().GetField("m_Color", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(oDlg, oStyle.Color == Color.Blue ? Color.Red : Color.Blue);
                    // With the starting thickness of 1, OK sets 1 + 3 = 4; the Cancel round offers
                    // 7, which must be discarded.
                    Get<NumericUpDown>(oDlg, "nudThickness").Value = oStyle.Thick + 3;
                    oDlg.DialogResult = eResult;
                };
                oTimer.Start();
                // The row double-clicked is styled, not the one selected.
                oFields.Items[0].Selected = true;
                // The click point lies in Items[1]: 5 pixels right of its left edge, at half its
                // height.
                Rectangle rc = oFields.Items[1].Bounds;
                typeof(FieldListView).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(oFields, new object[] { new MouseEventArgs(MouseButtons.Left, 2, rc.X + 5, rc.Y + rc.Height / 2, 0) });
                oTimer.Dispose();

                Assert.Equal(1, nChanged);
                Assert.False(oStyle.IsShow);
                Assert.False(oCurrent.Visible);
                Assert.Equal(Color.Blue, oStyle.Color);
                Assert.Equal(4, oStyle.Thick);
            }
        }

        /// <summary>
        /// Painting selects the first online device and draws it selected; binding the list again
        /// lets go of it.
        /// </summary>
        [Fact]
        public void DeviceListSelectsTheFirstOnlineDeviceUntilBoundAgain()
        {
            Device oDevice = StartWithSerialCharger();
            DeviceListCtrl oList = Get<DeviceListCtrl>("m_DeviceList");
            oList.Items.Add(new DeviceListItem(m_Config.DeviceSets[0]));
            // The device is set to Connected so that painting can select it.
            oDevice.ConnectionStatus = ConnectStatus.Connected;
            // OnPaint is protected and is invoked by name with a Graphics drawn onto a 10×10
            // bitmap.
            using (Bitmap oBmp = new Bitmap(10, 10))
            using (Graphics g = Graphics.FromImage(oBmp))
                typeof(DeviceListCtrl).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(oList, new object[] { new PaintEventArgs(g, Rectangle.Empty) });
            Assert.True(oList.SelectedItem.Selected);

            // Binding an empty collection must clear the selected device.
            oList.Bind(new DeviceListItemSettingCollection());
            Assert.Null(oList.SelectedDevice);
        }

        [Fact]
        public void OpenRecordingShowsItsFirstChannelOrSaysWhyNot()
        {
            string sFile = Path.Combine(m_sRoot, "saved.jsd");
            // The recording saved here holds the serial charger's two sections.
            StartWithSerialCharger().Document.Save(sFile);
            string sOther = Path.Combine(m_sRoot, "other.jsd");
            // Plain text in a .jsd file makes the second open fail.
            File.WriteAllText(sOther, "not a recording");

            // OpenRecording returns null on success and a message on failure.
            Assert.Null(m_Form.OpenRecording(sFile));
            Channel oOpened = Get<RecordListView>("m_RecordList").Channel;
            Assert.Equal(sFile, oOpened.Document.FileName);
            AssertShown(oOpened, oOpened.Sections[1]);

            Assert.Equal(sOther + " is not a recording that can be opened (InvalidFormat).", m_Form.OpenRecording(sOther));
            // A failed open leaves the previously opened channel and section shown.
            AssertShown(oOpened, oOpened.Sections[1]);
        }

        /// <summary>
        /// Of the chargers SN1 (already set) and SN2 and the keyboard KB1, which has no device
        /// configuration, SN2 and KB1 are offered and only SN2 is added; the dialog's OK follows its ticks.
        /// </summary>
        [Fact]
        public void NewlyAttachedHidDeviceIsOfferedAndAdded()
        {
            JSHID.m_sSysRoot = Path.Combine(m_sRoot, "sys");
            JSHID.m_sDevRoot = Path.Combine(m_sRoot, "dev");
            // Each entry makes sys/hidraw<serial>/device/uevent with HID_NAME and HID_UNIQ lines;
            // for example, "HIDCharger SN2" writes HID_NAME=HIDCharger and HID_UNIQ=SN2 under
            // hidrawSN2.
            foreach (string sEntry in new[] { "HIDCharger SN1", "HIDCharger SN2", "Keyboard KB1" })
            {
                string[] sPair = sEntry.Split(' ');
                string sDir = Path.Combine(JSHID.m_sSysRoot, "hidraw" + sPair[1], "device");
                Directory.CreateDirectory(sDir);
                File.WriteAllText(Path.Combine(sDir, "uevent"), "HID_NAME=" + sPair[0] + "\nHID_UNIQ=" + sPair[1] + "\n");
            }
            // The configuration already holds SN1, so only SN2 and KB1 count as new.
            m_Config.DeviceSets.Add(new DeviceListItemSetting { HIDInfo = new JSHIDPort { SerialNumber = "SN1" } });
            m_Form = new FormMain(m_Config, m_sConfigFile);

            List<JSHIDPort> lstPorts = m_Form.GetNewlyPorts();
            // The ports are sorted because directory order is not fixed; afterwards KB1 is at
            // index 0 and SN2 at index 1.
            lstPorts.Sort((a, b) => a.SerialNumber.CompareTo(b.SerialNumber));
            Assert.Equal(new[] { "KB1", "SN2" }, lstPorts.Select(o => o.SerialNumber));
            // The dialog's OK is enabled while a device is ticked.
            using (DlgNewlyDevice oDlg = new DlgNewlyDevice(new List<JSHIDPort> { lstPorts[1] }))
            {
                oDlg.Show();
                CheckedListBox oList = Get<CheckedListBox>(oDlg, "checkedListBox1");
                // Unticking the only item must disable OK.
                oList.SetItemChecked(0, false);
                Assert.False(Get<Button>(oDlg, "btnOK").Enabled);
                oList.SetItemChecked(0, true);
                Assert.True(Get<Button>(oDlg, "btnOK").Enabled);
            }
            // OK over KB1 alone, with nothing listed to tick, leaves the caller nothing to add.
            List<JSHIDPort> lstUnlisted = new List<JSHIDPort> { lstPorts[0] };
            using (DlgNewlyDevice oDlg = new DlgNewlyDevice(lstUnlisted))
            {
                oDlg.Show();
                Get<Button>(oDlg, "btnOK").PerformClick();
                Assert.Equal(DialogResult.OK, oDlg.DialogResult);
                // On OK the dialog empties the list it was given, since nothing in it was ticked.
                Assert.Empty(lstUnlisted);
            }
            // Both ports are passed, but only SN2 is added, so the count goes from 1 to 2.
            m_Form.AddDevices(lstPorts);
            Assert.Equal(2, m_Config.DeviceSets.Count);
            Device oDevice = m_Config.DeviceSets[1].Device;
            // The monitoring thread is joined after EJect so it stops before Dispose deletes the
            // sysfs tree it reads.
            oDevice.EJect();
            // Its monitor reads the sysfs tree that Dispose deletes.
            ((Thread)typeof(Device).GetField("m_threadScan", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oDevice)).Join();

            Assert.Equal("HIDCharger", m_Config.DeviceSets[1].FileName);
            // The stored HIDInfo is the very JSHIDPort instance that was offered.
            Assert.Same(lstPorts[1], m_Config.DeviceSets[1].HIDInfo);
            // The device list holds exactly one item, and it is the new device.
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
        [InlineData(0, false, null)]
        [InlineData(null, true, "The update check failed: Network")]
        public void UpdateCheckReportsTheServedVersion(int? nStep, bool bFromMenu, string sExpected)
        {
            Version oOwn = typeof(FormMain).Assembly.GetName().Version;
            string sVersion = new Version(oOwn.Major + nStep.GetValueOrDefault(), oOwn.Minor, oOwn.Build, oOwn.Revision).ToString();
            byte[] bytFile = Encoding.UTF8.GetBytes("<HardWareVersionFile><LatestVersion><Version>" + sVersion
                + "</Version><Date>2026-12-01</Date><FilePath>http://127.0.0.1/new.zip</FilePath><ChangeLog>Fixes.</ChangeLog></LatestVersion></HardWareVersionFile>");
            HttpListener oListener = new HttpListener();
            // The prefix has to match the address in App.config's UpdateUrl for the check to reach
            // this listener.
            oListener.Prefixes.Add("http://127.0.0.1:28765/");
            if (nStep.HasValue)
            {
                oListener.Start();
                // The handler serves exactly one request and then closes the response.
                Task.Run(() =>
                {
                    HttpListenerContext oContext = oListener.GetContext();
                    oContext.Response.OutputStream.Write(bytFile, 0, bytFile.Length);
                    oContext.Response.Close();
                });
            }
            m_Form = new FormMain(m_Config, m_sConfigFile);

            // With an unchanged version, a check from the menu reports that the program is up to
            // date, while an automatic check returns null.
            string sMessage = m_Form.CheckForUpdate(bFromMenu);
            // Closing the listener frees the port for the next inline case.
            oListener.Close();
            // string.Format puts the served version into {0}, and the other expected texts contain
            // no placeholder.
            Assert.Equal(sExpected == null ? null : string.Format(sExpected, sVersion), sMessage);
        }

        [Fact]
        public void ClosingEjectsDevicesAndSavesTheSettings()
        {
            // The window position is set before the form is built, and the form opens at exactly
            // these bounds.
            m_Config.MainWindowPos = new Rectangle(10, 20, 900, 600);
            Device oDevice = StartWithSerialCharger();
            m_Form.Show();
            Assert.Equal(new Rectangle(10, 20, 900, 600), m_Form.Bounds);
            m_Form.Bounds = new Rectangle(30, 40, 1000, 700);
            // The bounds are read back after setting them, so the saved value is compared with
            // what the form actually took.
            Rectangle rcClosed = m_Form.Bounds;

            // Closing must eject the device and write the settings file.
            m_Form.Close();

            Assert.True(oDevice.EJected);
            SysConfig oSaved = SysConfig.LoadFromFile(m_sConfigFile);
            Assert.Equal(rcClosed, oSaved.MainWindowPos);
            DeviceListItemSetting oSet = Assert.Single(oSaved.DeviceSets.Cast<DeviceListItemSetting>());
            Assert.Equal("SerialCharger", oSet.FileName);
            // One saved style is expected for each of the charger's five fields.
            Assert.Equal(5, oSet.FieldStyles.Count);
            // A comment put into a saved style by hand leaves the settings readable.
            File.WriteAllText(m_sConfigFile, File.ReadAllText(m_sConfigFile).Replace("<FieldStyle>", "<FieldStyle><!-- edited -->"));
            Assert.Equal(oSet.FieldStyles.Select(o => o.Color), SysConfig.LoadFromFile(m_sConfigFile).DeviceSets.Cast<DeviceListItemSetting>().Single().FieldStyles.Select(o => o.Color));
        }
    }
}
