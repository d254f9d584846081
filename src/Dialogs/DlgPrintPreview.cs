/*
 * Builds a print preview dialog that lays a device document's sections out across printed pages
 * and lets the user zoom, page through, set up and print them. Assigning DeviceDocument wraps each
 * section of the first channel in a PrintSection, and Load adds the header fields and selects a
 * range, which resets state and regenerates the preview. On each generation, BeginPrint calls
 * Reset, then PrintPage runs once per page: it draws the header on page one and the sections,
 * carrying the vertical offset from page to page, then the footer. The page count gathered during
 * generation drives the pager buttons and the page number box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Resources;
using System.Windows.Forms;
using garnoTra.BLL;
using garnoTra.Graph;

namespace garnoTra.Dialogs {
    public class DlgPrintPreview : Form {
        private bool m_bAutoZoom = true;
        /// <summary>
        /// One entry per section of the first channel, in channel order; the range combo and
        /// m_curSection index into this list.
        /// </summary>
        private List<PrintSection> m_lstPrintSections = new List<PrintSection>();
        private JsGraph m_Graph = new JsGraph(null);
        private garnoTra.BLL.PrintHeaderInfo m_printHeader = new PrintHeaderInfo();
        public Font m_fntFoot = new Font("Arial", 10);    // 跨页脚部分的字体
        public Pen m_penLine = new Pen(Color.Black, 1);   // 跨页脚部分线条颜色
        /// <summary>
        /// One-based number of the page being drawn; DrawFooter prints it before PrintPage advances
        /// it.
        /// </summary>
        int m_CurPage = 1;

        public DlgPrintPreview()
        {
            InitializeComponent();
        }

        DeviceDocument _document;
        // 设备数据文档
        public DeviceDocument DeviceDocument
        {
            get { return _document; }
            // Channels must hold at least one channel, and the document must be set before Load,
            // which reads DeviceName.
            set
            {
                _document = value;
                // 生成打印段文档
                foreach (Section sec in _document.Channels[0].Sections) {
                    PrintSection printSec = new PrintSection(sec, this);
                    m_lstPrintSections.Add(printSec);
                }
            }
        }

        int _CurrentSectionID;
        // 当前显示的段数据
        public int CurrentSectionID
        {
            get { return _CurrentSectionID; }
            set
            {
                // Also moves the print cursor, so a preview of the current section starts at this
                // index.
                _CurrentSectionID = value;
                m_curSection = this.CurrentSectionID;
            }
        }

        /// <summary>
        /// Vertical position in page units where the next section content starts; zero is the top
        /// of the margin area.
        /// </summary>
        float m_fOffsetY;
        int m_curSection = 0;
        /// <summary>
        /// Pages produced in the latest generation, counted up by PrintPage from the zero set by
        /// Reset.
        /// </summary>
        int m_PageCount;
        /// <summary>
        /// Called once per page, in order, after BeginPrint has reset all state; it sets
        /// HasMorePages to ask for another call.
        /// </summary>
        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e) {
            // A printer page is drawn in hundredths of an inch (its Display unit), the units of
            // MarginBounds, so rectangles and offsets need no conversion.
            bool hasMorePages;

            // 打印第1页需要加上抬头
            if (m_CurPage == 1) {
                // The header moves m_fOffsetY below itself, and the 10 units added next leave a
                // gap before the first section.
                m_printHeader.Print(e.Graphics, e.MarginBounds, ref m_fOffsetY, out hasMorePages);
                m_fOffsetY += 10;
            }
            while (true) {
                // m_fOffsetY carries the vertical position between sections and pages, so a
                // section continues where the previous one stopped.
                m_lstPrintSections[m_curSection].Print(e.Graphics, e.MarginBounds, chkPrintGraph.Checked, chkPrintGrid.Checked, ref m_fOffsetY, out hasMorePages);
                if (hasMorePages) break;
                // Index 1 of the range combo prints every section in a row on shared pages; any
                // other index stops after the one section.
                if (ddlSectionRange.SelectedIndex != 1 || m_curSection >= m_lstPrintSections.Count - 1) break;
                m_curSection+=1;
            }
            DrawFooter(e.Graphics, e.MarginBounds);

            if (hasMorePages) {
                // Whatever remains of a section continues at the top of the next page.
                m_fOffsetY = 0;
                e.HasMorePages = hasMorePages;
            } 
            m_CurPage++;
            m_PageCount++;

            // Only after the last page is the page count final, so the pager and the
            // "current/total" text are refreshed here.
            if (!e.HasMorePages) {
                RefreshPagerButtons();
                tbPageNo.Text = string.Format("{0}/{1}", printPreviewControl1.StartPage + 1, m_PageCount);
            }
        }

        // 绘制跨页脚部
        protected void DrawFooter(Graphics g, RectangleF rect)
        {
            g.DrawLine(m_penLine, rect.Left, rect.Bottom, rect.Right, rect.Bottom);

            RectangleF rcPageIndex = new RectangleF(rect.Left, rect.Bottom, rect.Width, 30);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Far;
            g.DrawString(m_CurPage.ToString(), m_fntFoot, Brushes.Black, rcPageIndex, format);
            format.Dispose();
        }

        private void printDocument1_QueryPageSettings(object sender, QueryPageSettingsEventArgs e) {
        }

        private void printPreviewControl1_SizeChanged(object sender, EventArgs e) {
            // PrintPreviewControl drops AutoZoom when its size changes, so it is set again while
            // automatic zoom is chosen.
            if (m_bAutoZoom) {
                printPreviewControl1.AutoZoom = true;
            }
        }

        /// <summary>
        /// Shared by every fixed zoom item: each Tag holds its factor as an invariant-culture
        /// string, e.g. "0.75" gives Zoom 0.75 on any locale, and clearing m_bAutoZoom stops
        /// SizeChanged from turning auto zoom back on.
        /// </summary>
        private void mruZoom_Click(object sender, EventArgs e) {
            m_bAutoZoom = false;
            printPreviewControl1.AutoZoom = false;

            mruZoom100.Checked = false;
            mruZoom150.Checked = false;
            mruZoom200.Checked = false;
            mruZoom25.Checked = false;
            mruZoom300.Checked = false;
            mruZoom50.Checked = false;
            mruZoom75.Checked = false;
            mruZoomAuto.Checked = false;
            
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            item.Checked = true;
            printPreviewControl1.Zoom = float.Parse(item.Tag.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }

        private void mruZoomAuto_Click(object sender, EventArgs e) {
            mruZoom100.Checked = false;
            mruZoom150.Checked = false;
            mruZoom200.Checked = false;
            mruZoom25.Checked = false;
            mruZoom300.Checked = false;
            mruZoom50.Checked = false;
            mruZoom75.Checked = false;
            mruZoomAuto.Checked = true;

            m_bAutoZoom = true;
            printPreviewControl1.AutoZoom = true;
        }

        private void mruPageSetup_Click(object sender, EventArgs e) {
            pageSetupDialog1.Document = this.printDocument1;
            DialogResult result = this.pageSetupDialog1.ShowDialog(this);
            if (result == DialogResult.OK) {
                // Regenerating the preview runs BeginPrint and PrintPage again with the new page
                // settings.
                this.printPreviewControl1.InvalidatePreview();
            }
        }

        private void mruPrint_Click(object sender, EventArgs e) {
            printDialog1.Document = this.printDocument1;
            DialogResult result = this.printDialog1.ShowDialog(this);

            if (result == DialogResult.OK) {
                this.printDocument1.PrinterSettings = this.printDocument1.PrinterSettings;
                // StandardPrintController prints without the progress dialog; printing starts
                // again from BeginPrint, so it does not disturb the preview's state.
                this.printDocument1.PrintController = new StandardPrintController();
                this.printDocument1.Print();
            }
        }

        // 打印对象开关
        private void printDocument1_BeginPrint(object sender, PrintEventArgs e) {
            Reset();
        }

        // 复位各个打印对象的数据
        void Reset()
        {
            m_fOffsetY = 0;
            m_CurPage = 1;
            for (int i = 0; i < m_lstPrintSections.Count; i++) {
                m_lstPrintSections[i].Reset();
            }
            if (ddlSectionRange.SelectedIndex == 1) {
                m_curSection = 0;
            } else {
                m_curSection = CurrentSectionID;
            }
            m_PageCount = 0;
            printPreviewControl1.StartPage = 0;
        }

        
        // Inch 转 厘米（保留1位)
        private decimal InchToCM(float inch)
        {
            return (decimal)Math.Round((double)inch * 2.54 / 100, 1);
        }

        // 厘米 转 英寸
        private float CmToInch(decimal cm)
        {
            return (float)Math.Round(cm * 100 / 2.54m, 1);
        }

        private void DlgPrintPreview_Load(object sender, EventArgs e)
        {
            // 设置页边距
            printDocument1.DefaultPageSettings.Margins = new Margins(50, 50, 50, 100);
            printDocument1.PrintController = new StandardPrintController();

            // 初始化表头
            m_printHeader.Fields.Add(new PrintField(Properties.Resources.PrintFieldDevice, _document.DeviceName));
            m_printHeader.Fields.Add(new PrintField(Properties.Resources.PrintFieldTime, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            // Setting the index raises SelectedIndexChanged, which performs the first reset and
            // preview.
            ddlSectionRange.SelectedIndex = 0;
        }

        // 选择区段
        private void ddlSectionRange_Click(object sender, EventArgs e)
        {
        }
        

        // 打印模式切换
        private void ddlSectionRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Focus moves to the page box, away from the combo.
            tbPageNo.Focus();
            Reset();
            if (ddlSectionRange.SelectedIndex == 0) {
                m_curSection = CurrentSectionID;
            } else {
                m_curSection = 0;
            }
            // Regeneration recounts the pages, as the range changes what is printed.
            printPreviewControl1.InvalidatePreview();
        }

        /// <summary>
        /// Handles both the graph and grid check boxes, whose values PrintPage passes to each
        /// section.
        /// </summary>
        private void chkPrintGraph_CheckedChanged(object sender, EventArgs e)
        {
            Reset();
            printPreviewControl1.InvalidatePreview();
        }

        private void OnNext()
        {
            // Stops at the last page, index m_PageCount - 1.
            if (printPreviewControl1.StartPage >= m_PageCount - 1) return;
            printPreviewControl1.StartPage = printPreviewControl1.StartPage + 1;
        }

        private void OnPrevious()
        {
            if (printPreviewControl1.StartPage <= 0) return;
            printPreviewControl1.StartPage = printPreviewControl1.StartPage - 1;
        }

        private void OnFirst()
        {
            printPreviewControl1.StartPage = 0;
        }

        private void OnLast()
        {
            printPreviewControl1.StartPage = m_PageCount - 1;
        }

        /// <summary>
        /// Enables every button, then turns off those that cannot move, e.g. 5 pages at StartPage 0
        /// leave only Next and Last enabled; a single page disables all four.
        /// </summary>
        private void RefreshPagerButtons()
        {
            btnMoveFirst.Enabled = true;
            btnMoveNext.Enabled = true;
            btnMovePrevios.Enabled = true;
            btnMoveLast.Enabled = true;

            if (m_PageCount == 1) {
                btnMoveFirst.Enabled = false;
                btnMoveNext.Enabled = false;
                btnMovePrevios.Enabled = false;
                btnMoveLast.Enabled = false;
            }
            if (printPreviewControl1.StartPage == 0) {
                btnMoveFirst.Enabled = false;
                btnMovePrevios.Enabled = false;
            }
            if (printPreviewControl1.StartPage == m_PageCount - 1) {
                btnMoveNext.Enabled = false;
                btnMoveLast.Enabled = false;
            }
        }

        private void btnMoveNext_Click(object sender, EventArgs e)
        {
            OnNext();
        }

        private void btnMovePrevios_Click(object sender, EventArgs e)
        {
            OnPrevious();
        }

        private void printPreviewControl1_StartPageChanged(object sender, EventArgs e)
        {
            RefreshPagerButtons();
            // Shows the one-based page over the total, e.g. StartPage 1 of 5 pages reads "2/5".
            tbPageNo.Text = string.Format("{0}/{1}", printPreviewControl1.StartPage + 1, m_PageCount);
        }

        private void btnMoveFirst_Click(object sender, EventArgs e)
        {
            OnFirst();
        }

        private void btnMoveLast_Click(object sender, EventArgs e)
        {
            OnLast();
        }

        /// <summary>
        /// Accepts a plain number or the "current/total" text: "3/5" fails the first parse, then
        /// its part before the slash, "3", moves to StartPage 2; numbers outside 1 to m_PageCount
        /// are ignored.
        /// </summary>
        private void tbPageNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return) {
                int no = 0;
                if (int.TryParse(tbPageNo.Text, out no)) {
                    if (no >= 1 && no <= m_PageCount) {
                        printPreviewControl1.StartPage = no - 1;
                    }
                }

                int pos = tbPageNo.Text.IndexOf("/");
                if (pos == -1) return;
                if (int.TryParse(tbPageNo.Text.Substring(0, pos), out no)) {
                    if (no >= 1 && no <= m_PageCount) {
                        printPreviewControl1.StartPage = no - 1;
                    }
                }
            }
        }

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both check boxes share one change handler, the zoom items carry their factors in Tag for
        /// mruZoom_Click, and printDocument1 feeds printPreviewControl1 through the BeginPrint and
        /// PrintPage handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DlgPrintPreview));
            this.toolStrip1 = new ToolStrip();
            this.toolStripButtonPrint = new ToolStripDropDownButton();
            this.mruPageSetup = new ToolStripMenuItem();
            this.mruPrint = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.btnZoom = new ToolStripDropDownButton();
            this.mruZoomAuto = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.mruZoom300 = new ToolStripMenuItem();
            this.mruZoom200 = new ToolStripMenuItem();
            this.mruZoom150 = new ToolStripMenuItem();
            this.mruZoom100 = new ToolStripMenuItem();
            this.mruZoom75 = new ToolStripMenuItem();
            this.mruZoom50 = new ToolStripMenuItem();
            this.mruZoom25 = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.btnMoveFirst = new ToolStripButton();
            this.btnMovePrevios = new ToolStripButton();
            this.tbPageNo = new ToolStripTextBox();
            this.btnMoveNext = new ToolStripButton();
            this.btnMoveLast = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripLabel1 = new ToolStripLabel();
            this.ddlSectionRange = new ToolStripComboBox();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.printPreviewControl1 = new PrintPreviewControl();
            this.printDocument1 = new PrintDocument();
            this.chkPrintGraph = new CheckBox();
            this.chkPrintGrid = new CheckBox();
            this.pageSetupDialog1 = new PageSetupDialog();
            this.printDialog1 = new PrintDialog();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new Size(18, 18);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.toolStripButtonPrint,
                this.toolStripSeparator3,
                this.btnZoom,
                this.toolStripSeparator4,
                this.btnMoveFirst,
                this.btnMovePrevios,
                this.tbPageNo,
                this.btnMoveNext,
                this.btnMoveLast,
                this.toolStripSeparator1,
                this.toolStripLabel1,
                this.ddlSectionRange,
                this.toolStripSeparator2});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripButtonPrint
            // 
            this.toolStripButtonPrint.DropDownItems.AddRange(new ToolStripItem[] {
                this.mruPageSetup,
                this.mruPrint});
            this.toolStripButtonPrint.Image = Properties.Resources.PRINT;
            resources.ApplyResources(this.toolStripButtonPrint, "toolStripButtonPrint");
            this.toolStripButtonPrint.Name = "toolStripButtonPrint";
            // 
            // mruPageSetup
            // 
            this.mruPageSetup.Name = "mruPageSetup";
            resources.ApplyResources(this.mruPageSetup, "mruPageSetup");
            this.mruPageSetup.Click += new EventHandler(this.mruPageSetup_Click);
            // 
            // mruPrint
            // 
            this.mruPrint.Name = "mruPrint";
            resources.ApplyResources(this.mruPrint, "mruPrint");
            this.mruPrint.Click += new EventHandler(this.mruPrint_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // btnZoom
            // 
            this.btnZoom.DropDownItems.AddRange(new ToolStripItem[] {
                this.mruZoomAuto,
                this.toolStripMenuItem1,
                this.mruZoom300,
                this.mruZoom200,
                this.mruZoom150,
                this.mruZoom100,
                this.mruZoom75,
                this.mruZoom50,
                this.mruZoom25});
            this.btnZoom.Image = Properties.Resources.ZoomHS;
            resources.ApplyResources(this.btnZoom, "btnZoom");
            this.btnZoom.Name = "btnZoom";
            // 
            // mruZoomAuto
            // 
            this.mruZoomAuto.Checked = true;
            this.mruZoomAuto.CheckState = CheckState.Checked;
            this.mruZoomAuto.Name = "mruZoomAuto";
            resources.ApplyResources(this.mruZoomAuto, "mruZoomAuto");
            this.mruZoomAuto.Click += new EventHandler(this.mruZoomAuto_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // mruZoom300
            // 
            this.mruZoom300.Name = "mruZoom300";
            resources.ApplyResources(this.mruZoom300, "mruZoom300");
            this.mruZoom300.Tag = "3.0";
            this.mruZoom300.Click += new EventHandler(this.mruZoom_Click);
            // 
            // mruZoom200
            // 
            this.mruZoom200.Name = "mruZoom200";
            resources.ApplyResources(this.mruZoom200, "mruZoom200");
            this.mruZoom200.Tag = "2.0";
            this.mruZoom200.Click += new EventHandler(this.mruZoom_Click);
            // 
            // mruZoom150
            // 
            this.mruZoom150.Name = "mruZoom150";
            resources.ApplyResources(this.mruZoom150, "mruZoom150");
            this.mruZoom150.Tag = "1.5";
            this.mruZoom150.Click += new EventHandler(this.mruZoom_Click);
            // 
            // mruZoom100
            // 
            this.mruZoom100.Name = "mruZoom100";
            resources.ApplyResources(this.mruZoom100, "mruZoom100");
            this.mruZoom100.Tag = "1.0";
            this.mruZoom100.Click += new EventHandler(this.mruZoom_Click);
            // 
            // mruZoom75
            // 
            this.mruZoom75.Name = "mruZoom75";
            resources.ApplyResources(this.mruZoom75, "mruZoom75");
            this.mruZoom75.Tag = "0.75";
            this.mruZoom75.Click += new EventHandler(this.mruZoom_Click);
            // 
            // mruZoom50
            // 
            this.mruZoom50.Name = "mruZoom50";
            resources.ApplyResources(this.mruZoom50, "mruZoom50");
            this.mruZoom50.Tag = "0.5";
            this.mruZoom50.Click += new EventHandler(this.mruZoom_Click);
            // 
            // mruZoom25
            // 
            this.mruZoom25.Name = "mruZoom25";
            resources.ApplyResources(this.mruZoom25, "mruZoom25");
            this.mruZoom25.Tag = "0.25";
            this.mruZoom25.Click += new EventHandler(this.mruZoom_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // btnMoveFirst
            // 
            this.btnMoveFirst.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnMoveFirst.Image = Properties.Resources.DataContainer_MoveFirstHS;
            resources.ApplyResources(this.btnMoveFirst, "btnMoveFirst");
            this.btnMoveFirst.Name = "btnMoveFirst";
            this.btnMoveFirst.Click += new EventHandler(this.btnMoveFirst_Click);
            // 
            // btnMovePrevios
            // 
            this.btnMovePrevios.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnMovePrevios.Image = Properties.Resources.DataContainer_MovePreviousHS;
            resources.ApplyResources(this.btnMovePrevios, "btnMovePrevios");
            this.btnMovePrevios.Name = "btnMovePrevios";
            this.btnMovePrevios.Click += new EventHandler(this.btnMovePrevios_Click);
            // 
            // tbPageNo
            // 
            resources.ApplyResources(this.tbPageNo, "tbPageNo");
            this.tbPageNo.BorderStyle = BorderStyle.FixedSingle;
            this.tbPageNo.Name = "tbPageNo";
            this.tbPageNo.KeyDown += new KeyEventHandler(this.tbPageNo_KeyDown);
            // 
            // btnMoveNext
            // 
            this.btnMoveNext.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnMoveNext.Image = Properties.Resources.DataContainer_MoveNextHS;
            resources.ApplyResources(this.btnMoveNext, "btnMoveNext");
            this.btnMoveNext.Name = "btnMoveNext";
            this.btnMoveNext.Click += new EventHandler(this.btnMoveNext_Click);
            // 
            // btnMoveLast
            // 
            this.btnMoveLast.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnMoveLast.Image = Properties.Resources.DataContainer_MoveLastHS;
            resources.ApplyResources(this.btnMoveLast, "btnMoveLast");
            this.btnMoveLast.Name = "btnMoveLast";
            this.btnMoveLast.Click += new EventHandler(this.btnMoveLast_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
            // 
            // ddlSectionRange
            // 
            this.ddlSectionRange.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.ddlSectionRange, "ddlSectionRange");
            this.ddlSectionRange.Items.AddRange(new object[] {
                resources.GetString("ddlSectionRange.Items"),
                resources.GetString("ddlSectionRange.Items1")});
            this.ddlSectionRange.Name = "ddlSectionRange";
            this.ddlSectionRange.SelectedIndexChanged += new EventHandler(this.ddlSectionRange_SelectedIndexChanged);
            this.ddlSectionRange.Click += new EventHandler(this.ddlSectionRange_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // printPreviewControl1
            // 
            this.printPreviewControl1.AutoZoom = false;
            resources.ApplyResources(this.printPreviewControl1, "printPreviewControl1");
            this.printPreviewControl1.Document = this.printDocument1;
            this.printPreviewControl1.Name = "printPreviewControl1";
            this.printPreviewControl1.UseAntiAlias = true;
            this.printPreviewControl1.Zoom = 0.4491017964071856;
            this.printPreviewControl1.StartPageChanged += new EventHandler(this.printPreviewControl1_StartPageChanged);
            this.printPreviewControl1.SizeChanged += new EventHandler(this.printPreviewControl1_SizeChanged);
            // 
            // printDocument1
            // 
            this.printDocument1.PrintPage += new PrintPageEventHandler(this.printDocument1_PrintPage);
            this.printDocument1.QueryPageSettings += new QueryPageSettingsEventHandler(this.printDocument1_QueryPageSettings);
            this.printDocument1.BeginPrint += new PrintEventHandler(this.printDocument1_BeginPrint);
            // 
            // chkPrintGraph
            // 
            resources.ApplyResources(this.chkPrintGraph, "chkPrintGraph");
            this.chkPrintGraph.BackColor = Color.Transparent;
            this.chkPrintGraph.Checked = true;
            this.chkPrintGraph.CheckState = CheckState.Checked;
            this.chkPrintGraph.Name = "chkPrintGraph";
            this.chkPrintGraph.UseVisualStyleBackColor = false;
            this.chkPrintGraph.CheckedChanged += new EventHandler(this.chkPrintGraph_CheckedChanged);
            // 
            // chkPrintGrid
            // 
            resources.ApplyResources(this.chkPrintGrid, "chkPrintGrid");
            this.chkPrintGrid.BackColor = Color.Transparent;
            this.chkPrintGrid.Checked = true;
            this.chkPrintGrid.CheckState = CheckState.Checked;
            this.chkPrintGrid.Name = "chkPrintGrid";
            this.chkPrintGrid.UseVisualStyleBackColor = false;
            this.chkPrintGrid.CheckedChanged += new EventHandler(this.chkPrintGraph_CheckedChanged);
            // 
            // printDialog1
            // 
            this.printDialog1.UseEXDialog = true;
            // 
            // DlgPrintPreview
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.chkPrintGrid);
            this.Controls.Add(this.chkPrintGraph);
            this.Controls.Add(this.printPreviewControl1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "DlgPrintPreview";
            this.Load += new EventHandler(this.DlgPrintPreview_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private ToolStrip toolStrip1;
        private PrintPreviewControl printPreviewControl1;
        private PrintDocument printDocument1;
        private ToolStripButton btnMovePrevios;
        private ToolStripButton btnMoveNext;
        private ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Index 0 prints only the current section and index 1 prints all sections.
        /// </summary>
        private ToolStripComboBox ddlSectionRange;
        private ToolStripLabel toolStripLabel1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripTextBox tbPageNo;
        private CheckBox chkPrintGraph;
        private CheckBox chkPrintGrid;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton btnMoveFirst;
        private ToolStripButton btnMoveLast;
        private ToolStripDropDownButton toolStripButtonPrint;
        private ToolStripMenuItem mruPageSetup;
        private ToolStripMenuItem mruPrint;
        private ToolStripDropDownButton btnZoom;
        private ToolStripMenuItem mruZoomAuto;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem mruZoom300;
        private ToolStripMenuItem mruZoom200;
        private ToolStripMenuItem mruZoom150;
        private ToolStripMenuItem mruZoom100;
        private ToolStripMenuItem mruZoom75;
        private ToolStripMenuItem mruZoom50;
        private ToolStripMenuItem mruZoom25;
        private PageSetupDialog pageSetupDialog1;
        private PrintDialog printDialog1;

    }
}
