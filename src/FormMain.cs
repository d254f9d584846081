/*
 * Main window that ties the device list to the views of one channel. Selecting a device,
 * double-clicking a channel, opening a recording or a document reset all go through ShowChannel,
 * which rebinds the event handlers and refills the section box, whose selection in turn drives
 * ShowSection. Device events may arrive on other threads and are queued onto the window's thread
 * with BeginInvoke before they touch controls. The SysConfig passed in supplies the window bounds
 * and device settings, gains and loses device settings from the menu, and is written back to its
 * file when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using garnoTra.BLL;
using garnoTra.Controls;
using garnoTra.Dialogs;
using garnoTra.Protocol;

namespace garnoTra
{
    /// <summary>
    /// Main window: the device list on the left; the chart, field list and record table of the
    /// shown channel on the right, with the section they show.
    /// </summary>
    public class FormMain : Form
    {
        /// <summary>
        /// Device settings are added to and removed from this object in place, and it is written to
        /// m_ConfigFile on closing.
        /// </summary>
        private SysConfig m_Config;
        private string m_ConfigFile;
        /// <summary>
        /// The channel the views show, from a device or from an opened recording.
        /// </summary>
        private Channel m_Channel;

        private DeviceListCtrl m_DeviceList;
        private DeviceLogChart m_Chart;
        private FieldListView m_FieldList;
        private RecordListView m_RecordList;
        private ComboBox m_cbSections;
        private CheckBox m_chkAllSections;

        public FormMain(SysConfig oConfig, string sConfigFile)
        {
            m_Config = oConfig;
            m_ConfigFile = sConfigFile;
            InitializeComponent();
            // An empty rectangle means no position was saved, so the default start position is
            // kept.
            if (m_Config.MainWindowPos != Rectangle.Empty)
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = m_Config.MainWindowPos;
            }
        }

        /// <summary>
        /// The devices start once the window has a handle, since their events are handed to it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            m_DeviceList.Bind(m_Config.DeviceSets);
        }

        #region Channel
        /// <summary>
        /// Binds the chart, field list and record table to the channel and lists its sections.
        /// </summary>
        internal void ShowChannel(Channel oChannel)
        {
            // A null channel leaves the current views as they are.
            if (oChannel == null)
                return;
            // The old channel's handlers must be removed while m_Channel still points to it, since
            // BindEvents works on m_Channel; re-showing the same channel thus unbinds and rebinds
            // it instead of doubling its handlers.
            if (m_Channel != null)
            {
                BindEvents(false);
            }
            m_Channel = oChannel;
            BindEvents(true);

            m_Chart.Channel = oChannel;
            m_Chart.Visible = true;
            m_FieldList.Document = oChannel.Document;
            m_RecordList.Channel = oChannel;

            m_cbSections.Items.Clear();
            foreach (Section oSection in oChannel.Sections)
            {
                m_cbSections.Items.Add(oSection);
            }
            // The newest section is selected, which raises SelectedIndexChanged and shows it.
            // Example: three sections give index 2. With no sections Count - 1 is -1, nothing is
            // selected, and the direct call below clears the views.
            m_cbSections.SelectedIndex = m_cbSections.Items.Count - 1;
            if (m_cbSections.SelectedIndex == -1)
            {
                ShowSection(null);
            }
        }

        /// <summary>
        /// Follows the shown channel: its new sections, and the resets and downloads of its device's
        /// document, after which the channel is shown again.
        /// </summary>
        private void BindEvents(bool bBind)
        {
            // The delegates are built anew on each call; removal still works because delegates for
            // the same method on the same instance compare equal.
            NewSectionEventHandler oNewSection = new NewSectionEventHandler(Channel_onNewSection);
            EventHandler oReset = new EventHandler(Document_Reset);
            TransModeChange oModeChanged = new TransModeChange(Document_OnDeviceModeChanged);
            if (bBind)
            {
                m_Channel.onNewSection += oNewSection;
                m_Channel.Document.OnDocumentReset += oReset;
                m_Channel.Document.OnDeviceModeChanged += oModeChanged;
            }
            else
            {
                m_Channel.onNewSection -= oNewSection;
                m_Channel.Document.OnDocumentReset -= oReset;
                m_Channel.Document.OnDeviceModeChanged -= oModeChanged;
            }
            // The device handler is removed first and added back only when binding, so the device
            // never holds it twice.
            if (m_Channel.Device != null)
            {
                m_Channel.Device.onDocumentReset -= oReset;
                if (bBind)
                    m_Channel.Device.onDocumentReset += oReset;
            }
        }

        private void ShowSection(Section oSection)
        {
            m_Chart.Section = oSection;
            m_FieldList.Section = oSection;
            // Without a section the table is only cleared, since in all-sections mode it binds none.
            if (oSection == null)
                m_RecordList.Reset();
            else
                m_RecordList.Section = oSection;
        }

        private void Channel_onNewSection(object sender, NewSectionEventArgs e)
        {
            if (this.InvokeRequired)
            {
                // The call is queued again on the window's thread, as the combo box may only be
                // changed there.
                this.BeginInvoke(new NewSectionEventHandler(Channel_onNewSection), new object[] { sender, e });
                return;
            }
            // A queued call can arrive after another channel was shown, so sections of any other
            // channel are ignored.
            if (sender == m_Channel)
            {
                m_cbSections.Items.Add(e.NewSection);
                // Selecting the added section makes the views follow it through
                // cbSections_SelectedIndexChanged.
                m_cbSections.SelectedIndex = m_cbSections.Items.Count - 1;
            }
        }

        /// <summary>
        /// A device that resets or replaces its document gets its channel shown again.
        /// </summary>
        private void Document_Reset(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler(Document_Reset), new object[] { sender, e });
                return;
            }
            // A channel without a device is left as it is.
            if (m_Channel.Device != null)
            {
                // ChannelNo counts from one, hence the -1; the device's current channel object for
                // that number replaces the shown one.
                ShowChannel(m_Channel.Device.Channels[m_Channel.ChannelNo - 1]);
            }
        }

        /// <summary>
        /// The views skip records while a download runs, so they are filled again at its end.
        /// </summary>
        private void Document_OnDeviceModeChanged(object sender, DeviceModeEventArgs e)
        {
            // Only the end of a batch refills the views; other mode changes are ignored.
            // Document_Reset moves itself to the window's thread if needed.
            if (e.Mode == DeviceModes.BatchEnd)
            {
                Document_Reset(sender, e);
            }
        }

        private void DeviceList_OnSelectionChanged(DeviceListItem oDli)
        {
            // A cleared selection leaves the current views showing.
            if (oDli != null)
            {
                ShowChannel(m_DeviceList.SelectedChannel);
            }
        }

        private void cbSections_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The cast gives null when nothing is selected, which clears the views.
            ShowSection(m_cbSections.SelectedItem as Section);
        }

        private void chkAllSections_CheckedChanged(object sender, EventArgs e)
        {
            // Both views take the new mode before the channel is shown again, which rebuilds the
            // section list and reselects the newest section under that mode.
            m_Chart.IsAllSections = m_chkAllSections.Checked;
            m_RecordList.IsAllSections = m_chkAllSections.Checked;
            if (m_Channel != null)
            {
                ShowChannel(m_Channel);
            }
        }
        #endregion

        #region Files
        /// <summary>
        /// Opens a saved recording and shows its first channel. Returns the message for a file
        /// that does not open, else null.
        /// </summary>
        internal string OpenRecording(string sFileName)
        {
            DeviceDocument oDoc = new DeviceDocument(sFileName);
            // The FileStatus value's name goes into the message.
            if (oDoc.FileStatus != DeviceDocument.JsFileOpenEnum.Success)
            {
                return string.Format("{0} is not a recording that can be opened ({1}).", sFileName, oDoc.FileStatus);
            }
            // The opened document's first channel is shown.
            ShowChannel(oDoc.Channels[0]);
            return null;
        }

        private string AskFileName(FileDialog oDlg, string sFilter)
        {
            oDlg.Filter = sFilter;
            // Null means the user cancelled; every caller checks for it.
            return oDlg.ShowDialog(this) == DialogResult.OK ? oDlg.FileName : null;
        }

        private void miOpen_Click(object sender, EventArgs e)
        {
            string sFile = AskFileName(new OpenFileDialog(), "Recordings (*.jsd)|*.jsd|All files (*.*)|*.*");
            if (sFile != null)
            {
                string sError = OpenRecording(sFile);
                if (sError != null)
                    MessageBox.Show(this, sError, Text);
            }
        }

        private void miSave_Click(object sender, EventArgs e)
        {
            // Saving needs a shown channel, since its document is what gets saved.
            if (m_Channel == null)
                return;
            string sFile = AskFileName(new SaveFileDialog(), "Recordings (*.jsd)|*.jsd");
            if (sFile != null)
                m_Channel.Document.Save(sFile);
        }

        private void miExportCsv_Click(object sender, EventArgs e)
        {
            string sFile = AskFileName(new SaveFileDialog(), "CSV (*.csv)|*.csv");
            if (sFile != null)
                ListViewToCsv.ExportToCsv(m_RecordList, sFile);
        }

        private void miExportExcel_Click(object sender, EventArgs e)
        {
            string sFile = AskFileName(new SaveFileDialog(), "Excel (*.xls)|*.xls");
            if (sFile != null)
                ListViewToExcel.ExportToExcel(m_RecordList, sFile);
        }

        /// <summary>
        /// The preview prints the sections of the document's first channel: the shown section when
        /// it is one of them, else the first. Null when there is none.
        /// </summary>
        internal DlgPrintPreview CreatePrintPreview()
        {
            if (m_Channel == null || m_Channel.Document.Channels[0].Sections.Count == 0)
                return null;
            DlgPrintPreview oDlg = new DlgPrintPreview();
            oDlg.DeviceDocument = m_Channel.Document;
            // IndexOf gives -1 when the selected section is not among the first channel's, or
            // nothing is selected, and Math.Max turns that into the first section. Example: the
            // third section of that channel selected gives 2.
            oDlg.CurrentSectionID = Math.Max(m_Channel.Document.Channels[0].Sections.IndexOf(m_cbSections.SelectedItem as Section), 0);
            return oDlg;
        }

        private void miPrintPreview_Click(object sender, EventArgs e)
        {
            DlgPrintPreview oDlg = CreatePrintPreview();
            if (oDlg != null)
            {
                oDlg.ShowDialog(this);
                // Disposing it detaches its hidden tables from the section.
                oDlg.Dispose();
            }
        }
        #endregion

        #region Devices
        private void miStartRecord_Click(object sender, EventArgs e)
        {
            // Without a selected device the command does nothing.
            if (m_DeviceList.SelectedDevice != null)
                m_DeviceList.SelectedDevice.StartRecord();
        }

        private void miStopRecord_Click(object sender, EventArgs e)
        {
            if (m_DeviceList.SelectedDevice != null)
                m_DeviceList.SelectedDevice.StopRecord();
        }

        /// <summary>
        /// The attached HID devices that no device setting holds yet.
        /// </summary>
        internal List<JSHIDPort> GetNewlyPorts()
        {
            List<JSHIDPort> lstPorts = JSHID.GetHIDPorts();
            // Drops every port whose serial number matches a stored setting, leaving only the new
            // ones.
            lstPorts.RemoveAll(new Predicate<JSHIDPort>(IsKnownPort));
            return lstPorts;
        }

        private bool IsKnownPort(JSHIDPort oPort)
        {
            foreach (DeviceListItemSetting oSet in m_Config.DeviceSets)
            {
                // Ports and settings are matched by serial number alone.
                if (oPort.SerialNumber == oSet.HIDInfo.SerialNumber)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a device setting for each port that has a device configuration, as the ports listed
        /// by DlgNewlyDevice do, and starts it in the device list.
        /// </summary>
        internal void AddDevices(List<JSHIDPort> lstPorts)
        {
            foreach (JSHIDPort oPort in lstPorts)
            {
                DeviceListItemSetting oSet = new DeviceListItemSetting();
                oSet.FileName = oPort.DeviceName;
                oSet.HIDInfo = oPort;
                // A port whose device configuration does not load is skipped and never stored in
                // the settings.
                oSet.LoadConfig();
                if (oSet.Config == null)
                    continue;
                m_Config.DeviceSets.Add(oSet);
                m_DeviceList.AddDevice(oSet);
            }
        }

        private void miAddDevices_Click(object sender, EventArgs e)
        {
            List<JSHIDPort> lstPorts = GetNewlyPorts();
            DlgNewlyDevice oDlg = new DlgNewlyDevice(lstPorts);
            if (oDlg.ShowDialog(this) == DialogResult.OK)
            {
                // The same list shown in the dialog is added; AddDevices skips the ports without a
                // configuration.
                AddDevices(lstPorts);
            }
        }

        private void miRemoveDevice_Click(object sender, EventArgs e)
        {
            DeviceListItem oDli = m_DeviceList.SelectedItem;
            if (oDli == null)
                return;
            // The setting is removed as well so the device is not saved and restarted at the next
            // launch.
            m_DeviceList.Remove(oDli);
            oDli.Device.EJect();
            m_Config.DeviceSets.Remove(oDli.Device.Setting);
        }
        #endregion

        #region Update
        /// <summary>
        /// Reads the update server's version file. Returns the message to show: the newer version,
        /// or, from the menu, that the program is up to date or why the check failed; else null.
        /// </summary>
        internal string CheckForUpdate(bool bFromMenu)
        {
            HardwareReason eReason;
            HardWareVersionFile oFile = HardWareVersionFile.FromUrl(ConfigurationManager.AppSettings["UpdateUrl"], out eReason);
            Version oLatest;
            if (oFile != null && Version.TryParse(oFile.LatestVersion.Version, out oLatest)
                && oLatest > Assembly.GetExecutingAssembly().GetName().Version)
            {
                return string.Format("Version {0} of {1} is available.\r\n{2}\r\n{3}", oFile.LatestVersion.Version,
                    oFile.LatestVersion.Date, oFile.LatestVersion.ChangeLog, oFile.LatestVersion.FilePath);
            }
            // The automatic check at start stays silent unless a newer version exists.
            if (!bFromMenu)
                return null;
            // A null file means the check failed, and eReason tells why.
            return oFile != null ? "The program is up to date." : "The update check failed: " + eReason;
        }

        private void ShowUpdate(bool bFromMenu)
        {
            string sMessage = CheckForUpdate(bFromMenu);
            if (sMessage != null)
                MessageBox.Show(this, sMessage, Text);
        }

        private void miCheckUpdate_Click(object sender, EventArgs e)
        {
            ShowUpdate(true);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Runs once the window is first visible, so the message box has a shown owner.
            if (m_Config.AutocheckUpdate)
                ShowUpdate(false);
        }
        #endregion

        /// <summary>
        /// Ejects the devices and saves the window position and device settings.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Every device is ejected and the window's bounds stored before the configuration is
            // written, so the next start restores both through the constructor and OnLoad.
            foreach (DeviceListItem oDli in m_DeviceList.Items)
            {
                oDli.Device.EJect();
            }
            m_Config.MainWindowPos = this.Bounds;
            m_Config.SavetoFile(m_ConfigFile);
        }

        private void miExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A field shown or hidden, by its check box or its style dialog, shows or hides its curve
        /// and ruler.
        /// </summary>
        private void FieldList_OnFieldStyleChanged(object sender, EventArgs e)
        {
            // Recomputes which rulers show after a field's visibility changes.
            m_Chart.ResetRulerVisible();
        }

        private void FieldList_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            m_Chart.ResetRulerVisible();
        }

        private ToolStripMenuItem AddMenu(ToolStripMenuItem oParent, string sText, EventHandler oClick)
        {
            // The constructor's click argument wires the handler; the item is returned to callers
            // that need it.
            ToolStripMenuItem oItem = new ToolStripMenuItem(sText, null, oClick);
            oParent.DropDownItems.Add(oItem);
            return oItem;
        }

        /// <summary>
        /// Builds the menu and three nested splits: device list on the left; on the right a section
        /// bar above the chart, which sits over the field and record lists. The bar is added after
        /// the views, so it docks to the top first and the views fill the rest. Splitter distances
        /// are set last, after the client size is set and layout has run.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            MenuStrip oMenu = new MenuStrip();
            ToolStripMenuItem miFile = new ToolStripMenuItem("&File");
            AddMenu(miFile, "&Open recording...", new EventHandler(miOpen_Click));
            AddMenu(miFile, "&Save recording...", new EventHandler(miSave_Click));
            AddMenu(miFile, "Export to &CSV...", new EventHandler(miExportCsv_Click));
            AddMenu(miFile, "Export to &Excel...", new EventHandler(miExportExcel_Click));
            AddMenu(miFile, "Print pre&view...", new EventHandler(miPrintPreview_Click));
            AddMenu(miFile, "E&xit", new EventHandler(miExit_Click));
            ToolStripMenuItem miDevice = new ToolStripMenuItem("&Device");
            AddMenu(miDevice, "&Start recording", new EventHandler(miStartRecord_Click));
            AddMenu(miDevice, "S&top recording", new EventHandler(miStopRecord_Click));
            AddMenu(miDevice, "&Add newly attached devices...", new EventHandler(miAddDevices_Click));
            AddMenu(miDevice, "&Remove device", new EventHandler(miRemoveDevice_Click));
            ToolStripMenuItem miHelp = new ToolStripMenuItem("&Help");
            AddMenu(miHelp, "&Check for update", new EventHandler(miCheckUpdate_Click));
            oMenu.Items.AddRange(new ToolStripItem[] { miFile, miDevice, miHelp });

            m_DeviceList = new DeviceListCtrl();
            m_DeviceList.Dock = DockStyle.Fill;
            m_DeviceList.OnSelectionChanged += new DeviceChange(DeviceList_OnSelectionChanged);
            m_DeviceList.onChannelDoubleClick += new ChannelDoubleClick(ShowChannel);

            m_cbSections = new ComboBox();
            m_cbSections.DropDownStyle = ComboBoxStyle.DropDownList;
            m_cbSections.Width = 240;
            m_cbSections.SelectedIndexChanged += new EventHandler(cbSections_SelectedIndexChanged);
            m_chkAllSections = new CheckBox();
            m_chkAllSections.Text = "All sections";
            m_chkAllSections.AutoSize = true;
            m_chkAllSections.CheckedChanged += new EventHandler(chkAllSections_CheckedChanged);
            FlowLayoutPanel oBar = new FlowLayoutPanel();
            oBar.Dock = DockStyle.Top;
            oBar.Height = 30;
            oBar.Controls.Add(m_cbSections);
            oBar.Controls.Add(m_chkAllSections);

            // Hidden until a channel is bound, since the graph draws from the channel.
            m_Chart = new DeviceLogChart();
            m_Chart.Dock = DockStyle.Fill;
            m_Chart.Visible = false;
            m_FieldList = new FieldListView();
            m_FieldList.Dock = DockStyle.Fill;
            m_FieldList.OnFieldStyleChanged += new EventHandler(FieldList_OnFieldStyleChanged);
            m_FieldList.ItemChecked += new ItemCheckedEventHandler(FieldList_ItemChecked);
            m_RecordList = new RecordListView();
            m_RecordList.Dock = DockStyle.Fill;

            SplitContainer oLists = new SplitContainer();
            oLists.Dock = DockStyle.Fill;
            oLists.Panel1.Controls.Add(m_FieldList);
            oLists.Panel2.Controls.Add(m_RecordList);
            SplitContainer oViews = new SplitContainer();
            oViews.Dock = DockStyle.Fill;
            oViews.Orientation = Orientation.Horizontal;
            oViews.Panel1.Controls.Add(m_Chart);
            oViews.Panel2.Controls.Add(oLists);
            SplitContainer oMain = new SplitContainer();
            oMain.Dock = DockStyle.Fill;
            oMain.Panel1.Controls.Add(m_DeviceList);
            oMain.Panel2.Controls.Add(oViews);
            oMain.Panel2.Controls.Add(oBar);

            this.ClientSize = new Size(1360, 800);
            this.Controls.Add(oMain);
            this.Controls.Add(oMenu);
            this.MainMenuStrip = oMenu;
            this.Text = "garnoTra";
            this.ResumeLayout(false);
            this.PerformLayout();
            oMain.SplitterDistance = 560;
            oViews.SplitterDistance = 420;
            oLists.SplitterDistance = 300;
        }
    }
}
