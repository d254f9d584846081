/*
 * Shows a channel's records as rows. There is a Time column, one column per document field and,
 * when IsAllSections is set, a final Section column. Assigning Channel resets the list, rebuilds
 * the columns and binds the newest section. BindSection fills rows from that section or from every
 * section, then subscribes to the section's data arrival so that new records are appended and
 * scrolled into view. Arrivals are marshalled with Invoke, and rows are built under lock(this).
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using garnoTra.BLL;

namespace garnoTra.Controls
{
    public class RecordListView:ListView
    {

        #region  初始化
        private Channel m_Channel;
        /// <summary>
        /// Changing this does not rebind. It takes effect at the next BindSection.
        /// </summary>
        private bool m_IsAllSections = false;
        public bool IsAllSections
        {
            get { return m_IsAllSections; }
            set { m_IsAllSections = value; }
        }

        public RecordListView()
        {
            InitializeComponent();
        }


        public RecordListView(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);

            InitializeComponent();
        }
        
        public Channel  Channel
        {
            get { return m_Channel; }
            set
            {
                // The old section is let go first. Null is stored but not bound.
                Reset();
                m_Channel = value;
                if (m_Channel != null)
                {
                    Bind(m_Channel);
                }
            }
        }

        /// <summary>
        /// 支持重绘，波形变化时显示
        /// </summary>
        Section m_Section;
        public garnoTra.BLL.Section Section
        {
            get { return m_Section; }
            set 
            {
                // Unhooking first means reassigning the same section does not subscribe it twice.
                CancelBindSection(m_Section);
                m_Section = value;
                BindSection(m_Section);
            }
        }

        public void Bind(Channel oChannel)
        {
            this.Items.Clear();
            // BindColumns reads m_Channel, not oChannel, so m_Channel must already hold the
            // channel being bound.
            this.Columns.Clear();
            BindColumns();
            // A channel with no sections is left with columns and no rows.
            if (oChannel.Sections.Count > 0)
            {
                Section = oChannel.Sections[oChannel.Sections.Count - 1];
            }
        }

        public void Reset()
        {
            this.Items.Clear();
            // This unhooks the section through the property before clearing the field.
            CancelBindSection(Section);
            m_Section = null;
        }
        protected void CancelBindSection(Section oSection)
        {
            if (oSection == null)
                return;
            oSection.OnDataArrival -= new DataArrival(oSection_OnDataArrival);
        }

        private void oSection_OnDataArrival(object sender, DeviceRecordEventArgs e)
        {
            // The call is re-run on the UI thread with Invoke, and this thread stops here.
            if (this.InvokeRequired)
            {
                DataArrival d = new DataArrival(oSection_OnDataArrival);
                this.Invoke(d, new object[] { sender, e });
                return;
            }
            // Records that arrive in BatchBegin mode are skipped.
            if (e.m_Device.Mode != DeviceModes.BatchBegin)
            {
                lock(this)                    
                {
                    if(m_IsAllSections)
                    {
                        // The name is taken from the bound section, not from the sender.
                        AppendRecord(e.m_Record, Section.Name,true); 
                    }
                    else
                    {
                        AppendRecord(e.m_Record, true); 
                    }
                }
            }
        }

        protected void BindSection(Section oSection)
        {
            
            // A null section clears the list unless all sections are shown. In all-sections mode
            // the rows are still rebuilt from the channel.
            if (!m_IsAllSections && oSection == null)
            {
                Reset();
                return;
            }
            if (m_IsAllSections)
            {
                // The Section column is added once, as the last column. This reads the last
                // column, so at least one column must already exist.
                if (string.Compare(this.Columns[this.Columns.Count -1].Text, "Section") != 0)
                {
                    ColumnHeader oCol = new ColumnHeader();
                    oCol.Text = "Section";
                    oCol.TextAlign = HorizontalAlignment.Right;
                    oCol.Width = 100;
                    Columns.Add(oCol);
                }
            }
            else
            {
                if (string.Compare(this.Columns[this.Columns.Count - 1].Text, "Section") == 0)
                {
                    Columns.Remove(Columns[Columns.Count - 1]);
                }
            }

            // Existing records are loaded before subscribing, so live records are appended after
            // them.
            BindRecords();
            if (oSection != null)
                oSection.OnDataArrival += new DataArrival(oSection_OnDataArrival);
        }

        private void BindColumns()
        {
            ColumnHeader oCol = new ColumnHeader();
            oCol.Text = "Time";
            oCol.TextAlign = HorizontalAlignment.Right;
            oCol.Width = 80;
            this.Columns.Add(oCol);
            foreach (Field curField in m_Channel.Document.Fields)
            {
                oCol = new ColumnHeader();
                oCol.Text = curField.Name;
                oCol.TextAlign = HorizontalAlignment.Right;
                oCol.Width = 60;
                this.Columns.Add(oCol);
            }

            // A blank column is added before HeaderSize resizing, which stretches the last column
            // to the remaining width. The blank column is then removed, so no field column is
            // stretched.
            this.Columns.Add(new ColumnHeader());

            this.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            this.Columns.RemoveAt(this.Columns.Count - 1);
            this.Columns[0].Width = 100;
        }
        private void BindRecords()
        {
            if (!m_IsAllSections && m_Section==null)
            {
                return;
            }
            lock (this)
            {

                Items.Clear();
                if (m_IsAllSections)
                {
                    // Rows go section by section, with records in order, each tagged with its
                    // section's name.
                    for(int i=0;i<m_Channel.Sections.Count;i++)
                    {
                        for (int k = 0; k < m_Channel.Sections[i].Records.Count; k++)
                        {
                            AppendRecord(m_Channel.Sections[i].Records[k], m_Channel.Sections[i].Name, false);
                        }
                    }
                }
                else
                {
                    for (int n = 0; n < m_Section.Records.Count; n++)
                    {
                        AppendRecord(m_Section.Records[n],  false);
                    }
                }
            }
        }
        private void AppendRecord(Record oRecord,bool bScroll)
        {
            ListViewItem oItem = new ListViewItem();
            // AbstractTime is in seconds, rounded to hundredths before it is split, so the fraction
            // shown never rounds to 0 or 1. Above about 2,147,483 seconds the millisecond count no
            // longer fits an int.
            TimeSpan oSpan = new TimeSpan(0, 0, 0, 0, (int)Math.Round(oRecord.AbstractTime * 100) * 10);
            // Hours come from TotalHours, so they can pass 24. 3725.5 seconds gives 3725500 ms and
            // the text 1:02:05, then .5 is added below.
            oItem.Text = string.Format("{0:#0}:{1:00}:{2:00}", (int)oSpan.TotalHours, oSpan.Minutes, oSpan.Seconds);
            if (oSpan.Milliseconds > 0)
            {
                oItem.Text += ((float)oSpan.Milliseconds / 1000).ToString("#0.##").Replace("0.", ".");
            }
            // There must be at least as many document fields as the record has values.
            for (int i = 0; i < oRecord.m_values.Length; i++)
            {
                oItem.SubItems.Add(oRecord.m_values[i].ToString(m_Channel.Document.Fields[i].Format));
            }
            // Any exception from adding the row or scrolling to it is swallowed, and that row is
            // not shown.
            try
            {
                Items.Add(oItem);
                if (bScroll)
                    oItem.EnsureVisible();
            }
            catch { }
        }
        private void AppendRecord(Record oRecord,string SectionName,bool bScroll)
        {
            ListViewItem oItem = new ListViewItem();
            TimeSpan oSpan = new TimeSpan(0, 0, 0, 0, (int)Math.Round(oRecord.AbstractTime * 100) * 10);
            oItem.Text = string.Format("{0:#0}:{1:00}:{2:00}", (int)oSpan.TotalHours, oSpan.Minutes, oSpan.Seconds);
            if (oSpan.Milliseconds > 0)
            {
                oItem.Text += ((float)oSpan.Milliseconds / 1000).ToString("#0.##").Replace("0.", ".");
            }
            for (int i = 0; i < oRecord.m_values.Length; i++)
            {
                oItem.SubItems.Add(oRecord.m_values[i].ToString(m_Channel.Document.Fields[i].Format));
            }
            // The section name goes last, to match the Section column at the end.
            oItem.SubItems.Add(SectionName);
            try
            {
                Items.Add(oItem);
                if (bScroll)
                    oItem.EnsureVisible();
            }
            catch { }
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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
                // The data-arrival handler is removed on dispose so the section no longer calls
                // into this control.
                CancelBindSection(m_Section);
            }

            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.DoubleBuffered = true;
            this.SuspendLayout();
            this.FullRowSelect = true;
            this.GridLines = true;
            this.HideSelection = false;
            this.Size = new System.Drawing.Size(368, 279);
            this.View = System.Windows.Forms.View.Details;
            this.ResumeLayout(false);

        }
            
        #endregion
    }

}
