/*
 * Lists a document's fields, one row each, with Name, Value and Style columns. Assigning Document
 * rebuilds the rows, tagging each row with its DocField and the Style cell with the FieldStyle,
 * and each checkbox mirrors IsShow. Assigning Section hooks the data-arrival and selection events
 * that fill the Value column, where value i of a record goes to row i. A double-click opens a
 * style dialog, writes the result back into the FieldStyle and raises OnFieldStyleChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;


using garnoTra.BLL;
using garnoTra.Dialogs;


namespace garnoTra.Controls
{
    public class FieldListView : ListView
    {
        #region  初始化
        private DeviceDocument m_Doc;

        Section _Section;
        /// <summary>
        /// While true, check changes are not copied into the field style. It is set while code, not
        /// the user, changes checkboxes.
        /// </summary>
        private bool m_IsBinding;
        public event EventHandler OnFieldStyleChanged;

        private System.ComponentModel.IContainer components;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;

        public FieldListView()
        {
            InitializeComponent();
        }


        public FieldListView(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);

            InitializeComponent();
        }

        public DeviceDocument Document
        {
            get { return m_Doc; }
            set
            {
                // A null document is ignored, and the current rows stay.
                if (value != null)
                {
                    m_Doc = value;
                    
                    BindDocument(m_Doc);
                }
            }

        }


        public Section Section
        {
            get { return _Section; }
            set
            {
                // The old section's handlers are removed first. A null value then leaves _Section
                // pointing at the old, now unhooked, section.
                if (_Section != null)
                {
                    Reset();
                }
                if (value != null)
                {
                    _Section = value;
                    BindSection(value);
                }
            }
        }

        /// <summary>
        /// 双击spilt不进入下面的方法
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // 0x0203 is WM_LBUTTONDBLCLK. It is turned into OnMouseDoubleClick here and never
            // passed to the base ListView.
            if (m.Msg == 0x0203)
            {
                long l = (long)m.LParam;
                int yPos = (int)(l >> 16);
                // The low word of lParam is x and the high word is y, so 0x00280064 gives x 100
                // and y 40.
                int xPos = (int)(l & 0xffff);
                this.OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, xPos, yPos, 0));

            }
            else
            {
                base.WndProc(ref m);
            }
        }
        
        public void Reset()
        {
            if (_Section != null)
            {
                _Section.OnDataArrival -= new DataArrival(oSection_OnDataArrival);
                _Section.SelectedIndexChanged -=new EventHandler(oSection_SelectedIndexChanged);
            }
        }

        private void BindDocument(DeviceDocument oDoc)
        {
            m_IsBinding = true;
            this.Items.Clear();
            foreach (DocField curField in oDoc.Fields)
            {
                ListViewItem oItem = new ListViewItem(curField.Name);
                oItem.Tag = curField;
                this.Items.Add(oItem);
                // The Value cell starts empty. The Style cell's Tag carries the FieldStyle for
                // OnDrawSubItem and the style dialog.
                oItem.SubItems.Add(string.Empty);
                oItem.SubItems.Add(string.Empty).Tag = curField.Style;
                // Setting Checked raises OnItemChecked, and m_IsBinding keeps that from writing
                // back to the style.
                oItem.Checked = curField.Style.IsShow;
            }

            // The name column fits its content, and the style column fits its header.
            Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);

            m_IsBinding = false;
        }


        private void BindSection(Section oSection)
        {
            oSection.OnDataArrival += new DataArrival(oSection_OnDataArrival);
            oSection.SelectedIndexChanged += new EventHandler(oSection_SelectedIndexChanged);
        }

        private void oSection_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only file documents react to selection. Live data updates through OnDataArrival.
            if (!Document.IsFromFile)
                return;

            // Invoke waits until the UI thread has filled the values.
            if (this.InvokeRequired)
            {
                EventHandler d = new EventHandler(oSection_SelectedIndexChanged);
                this.Invoke(d, new object[] { sender, e });
            }
            else
            {
                // An index of -1 blanks every value. Otherwise the selected record's values are
                // formatted with each document field's Format.
                if (Section.SelectedIndex == -1)
                {
                    for (int i = 0; i < this.Items.Count; i++)
                    {
                        Items[i].SubItems[1].Text = string.Empty;
                    }
                }
                else
                {
                    for (int i = 0; i < this.Items.Count; i++)
                    {
                        Items[i].SubItems[1].Text = Section.SelectedRecord.m_values[i].ToString(m_Doc.Fields[i].Format);
                    }
                }
            }
        }

        #endregion

        private void oSection_OnDataArrival(object sender, DeviceRecordEventArgs e)
        {
            // Records that arrive while the device is in BatchBegin mode are not shown.
            if (e.m_Device.Mode != DeviceModes.BatchBegin)
            {
                if (this.InvokeRequired)
                {
                    DataArrival d = new DataArrival(oSection_OnDataArrival);
                    this.Invoke(d, new object[] { sender, e });
                }
                else
                {
                    for (int i = 0; i < this.Items.Count; i++)
                    {
                        // This path formats with the device's field configuration, while the
                        // selection path uses the document's fields.
                        Items[i].SubItems[1].Text = e.m_Record.m_values[i].ToString(m_Doc.Device.Config.FieldConfiguration.m_Fileds[i].Format);
                    }
                }
            }
        }



        #region  办图
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            // Items are not drawn by default, so all row content comes from OnDrawSubItem.
            e.DrawDefault = false;

        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            e.DrawDefault = true;
            // The Style column draws a line in the field's colour and thickness, centred
            // vertically and inset 2 pixels at each end.
            if (e.ColumnIndex == 2)
            {
                e.DrawDefault = false;
                e.DrawBackground();
                FieldStyle style = e.SubItem.Tag as FieldStyle;

                Pen oPen = new Pen(style.Color, style.Thick);
                e.Graphics.DrawLine(oPen, e.Bounds.Left + 2, (e.Bounds.Top + e.Bounds.Bottom) / 2, e.Bounds.Right - 2, (e.Bounds.Top + e.Bounds.Bottom) / 2);
                oPen.Dispose();

                if (e.Item.Selected)
                {
                    e.DrawFocusRectangle(e.Bounds);
                }
            }

        }


        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            // Only user check changes update IsShow.
            if (!m_IsBinding)
            {
                DocField oField = e.Item.Tag as DocField;
                oField.Style.IsShow = e.Item.Checked;
            }
            base.OnItemChecked(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // The cursor becomes a hand only over an item's label.
            if (this.HitTest(e.X, e.Y).Location == ListViewHitTestLocations.Label)
            {
                this.Cursor = System.Windows.Forms.Cursors.Hand;
            }
            else
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }


        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The style column is refitted to its header on every resize.
            Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);

        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
        }
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            ListViewHitTestInfo hit = this.HitTest(e.Location);
            // A double-click on empty space does nothing.
            if (hit.Item == null)
                return;

            // The dialog starts from, and writes back to, the style of the item under the cursor.
            BLL.FieldStyle oStyle = hit.Item.SubItems[2].Tag as BLL.FieldStyle;
            DlgFieldStyle dlg = new DlgFieldStyle(oStyle);
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                oStyle.IsShow = dlg.FieldVisible;
                oStyle.Color = dlg.FieldColor;
                oStyle.Thick = dlg.Thickness;

                // Checked is set under m_IsBinding because the style already holds the new IsShow.
                m_IsBinding = true;
                hit.Item.Checked = oStyle.IsShow;
                m_IsBinding = false;
                // The row is redrawn so the new line style shows at once.
                this.RedrawItems(hit.Item.Index, hit.Item.Index, true);
                if (OnFieldStyleChanged != null)
                {
                    // The event's sender is the changed FieldStyle, not this control.
                    OnFieldStyleChanged(oStyle, new EventArgs());
                }
            }
            // The dialog is disposed whatever the result.
            dlg.Dispose();
            base.OnMouseDoubleClick(e);
        }

        protected override void OnClick(EventArgs e)
        {


            base.OnClick(e);
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Value";
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Style";
            // 
            // FieldListView
            // 
            this.CheckBoxes = true;
            this.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.FullRowSelect = true;
            this.MultiSelect = false;
            this.OwnerDraw = true;
            this.View = System.Windows.Forms.View.Details;
            this.ResumeLayout(false);

        }
            
        #endregion
    }
}
