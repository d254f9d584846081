/*
 * Draws a chart of one channel's recorded fields: a vertical scale per distinct ruler name down
 * the sides, a time axis along the bottom and one polyline per field in a central work area, with
 * value and time labels at the selected record. Setting Channel builds the rulers and lines from
 * the document's fields and binds its last section. Binding a section replays that section's
 * records, or every section's when IsAllSections is set, into the rulers, time line and lines,
 * then subscribes to the section's events so records arriving on a device thread are appended
 * under the same lock that Draw holds. Keys, mouse and double-click move the selected record,
 * possibly across sections. The zoom calls stretch and shift a virtual rectangle that Recalculate
 * uses to lay out the rulers and the time line. The second class draws one text box with a leader
 * line back to its origin point.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;

using garnoTra.BLL;
using System.Collections;
using garnoTra.Properties;

namespace garnoTra.Graph
{
    /// <summary>
    /// Owns the rulers, field lines and time line of one chart; lock(this) guards these lists
    /// against the data handler, and since Monitor locks are reentrant the nested Reset and
    /// BindSection calls inside a held lock do not block.
    /// </summary>
    internal class JsGraph : BaseGraphItem
    {
        /// <summary>
        /// Result of HitTest; Client means the plotting work area, which is tested before rulers
        /// and the time line.
        /// </summary>
        public enum HitTestCode { Client, Ruler, TimeLine, Other }

        /// <summary>
        /// TopMargin is the work area's top edge; BottomMargin plus the 15-pixel time line band is
        /// kept free at the bottom.
        /// </summary>
        public const int TopMargin = 5;
        public const int LeftMargin = 5;
        public const int RightMargin = 5;
        public const int BottomMargin = 10;
        /// <summary>
        /// Pushes the flag into the time line so both agree, but does not rebind, so the records
        /// shown change only on the next section binding.
        /// </summary>
        public bool IsAllSections {
            get { return m_IsAllSections; }
            set { m_IsAllSections = value; m_TimeLine.IsAllSections = value; }
        }
        private bool m_IsAllSections = false;

        private garnoTra.BLL.Channel m_Channel = null;
        /// <summary>
        /// One entry per document field in field order, so Lines[i] pairs with field i and with
        /// m_values[i] of every record.
        /// </summary>
        private List<GraphFieldLine> Lines = new List<GraphFieldLine>();
        /// <summary>
        /// One ruler per distinct RulerName, in order of first appearance; the index parity decides
        /// the side in Recalculate and indexes the selected ruler.
        /// </summary>
        private List<Ruler> m_Rulers = new List<Ruler>();
        /// <summary>
        /// Maps a RulerName to the same Ruler object held in m_Rulers, so several fields can share
        /// one scale.
        /// </summary>
        private Hashtable m_HashRulers = new Hashtable();

        private TimeLine m_TimeLine;
        private Cursor m_Cursor;
        /// <summary>
        /// Index into m_Rulers, hidden rulers included; the ruler at this index is drawn
        /// highlighted and supplies the grid.
        /// </summary>
        private int m_SelectedRulerIndex = 0;

        /// <summary>
        /// Plotting area in control coordinates, recomputed by Recalculate from the visible ruler
        /// count and the bounds.
        /// </summary>
        private System.Drawing.Rectangle m_WorkArea;
        /// <summary>
        /// The work area stretched and shifted by zoom and pan; rulers and the time line are laid
        /// out along it, so zoomed content beyond the work area falls outside the clip.
        /// </summary>
        private Rectangle m_VirtualRect = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Zoom factors relative to the work area; while m_dScalX is 1 the virtual rectangle is
        /// resynced to the work area on layout.
        /// </summary>
        private double m_dScalX = 1, m_dScalY = 1;

        /// <summary>
        /// The time line and cursor draw on the same host control as the chart.
        /// </summary>
        public JsGraph(Control oCtrl) : base(oCtrl)
        {
            m_TimeLine = new TimeLine(oCtrl);
            m_Cursor = new Cursor(oCtrl);
        }

        public garnoTra.BLL.Channel Channel
        {
            get { return m_Channel; }
            // Null is ignored, so a channel cannot be cleared; any other value, even the current
            // one, rebuilds all rulers and lines.
            set
            {
                if (value == null)
                    return;
                m_Channel = value;
               BindDocument(value);
            }
        }


        garnoTra.BLL.Section m_Section = null;
        /// <summary>
        /// Current section whose records are shown and whose events are subscribed; null clears all
        /// plotted data.
        /// </summary>
        public garnoTra.BLL.Section Section
        {
            get
            {
                return m_Section;
            }
            set
            {
                if (value != null)
                {
                    // Unsubscribes the previous section first so only the new one feeds data and
                    // repaints.
                    this.CancelBindSection(m_Section);
                    BindSection(value);
                    // Assigned after BindSection because its Reset clears m_Section through
                    // CancelBindSection.
                    m_Section = value;
                }
                else
                {
                    // Reset also unsubscribes the current section and leaves m_Section null.
                    Reset();

                }
            }
        }

        private void BindDocument(garnoTra.BLL.Channel oChannel)
        {
            lock (this)
            {
                DeviceDocument oDoc = oChannel.Document;

                m_Rulers.Clear();
                m_SelectedRulerIndex = 0;
                m_HashRulers.Clear();
                Lines.Clear();
                Reset();
                for (int i = 0; i < oChannel.Document.Fields.Count; i++)
                {
                    if (!m_HashRulers.Contains(oDoc.Fields[i].RulerName))
                    {
                        Ruler oRuler = new Ruler(oDoc.Fields[i].RulerName, oDoc.Fields[i], m_Ctrl);
                        m_Rulers.Add(oRuler);
                        m_HashRulers.Add(oDoc.Fields[i].RulerName, oRuler);
                        // A ruler's visibility comes from the style of the first field that named
                        // it.
                        oRuler.Visible = oRuler.m_Field.Style.IsShow;

                    }
                    (m_HashRulers[oDoc.Fields[i].RulerName] as Ruler).BindingFields.Add(oDoc.Fields[i]);
                    // The line keeps its ruler so Draw can turn its values into y positions on
                    // that scale.
                    Lines.Add(new GraphFieldLine(oDoc.Fields[i], m_HashRulers[oDoc.Fields[i].RulerName] as Ruler));
                }
                // Assigning through the property binds the section and subscribes to its events.
                if (oChannel.Sections.Count > 0)
                    Section = oChannel.Sections[oChannel.Sections.Count - 1];
            }

            Recalculate();

        }

        /// <summary>
        /// Empties the accumulated values of every ruler, the time line and every line, and
        /// detaches the current section, so a following bind starts from nothing.
        /// </summary>
        public void Reset()
        {
            lock (this)
            {
                for (int i = 0; i < m_Rulers.Count; i++)
                    m_Rulers[i].Reset();
                m_TimeLine.Reset();
                for (int i = 0; i < Lines.Count; i++)
                    Lines[i].Reset();
                CancelBindSection(Section);
            }
        }

        /// <summary>
        /// Replays records into the rulers, the time line and the lines field by field, then
        /// subscribes to the section's events; in all-sections mode every section's records are
        /// replayed in section order while the argument only sets the time line's section and the
        /// subscriptions.
        /// </summary>
        protected void BindSection(garnoTra.BLL.Section oSection)
        {
            // Same lock as the data handler, which appends to these lists on a device thread.
            lock (this)
            {
                // Clears values from any earlier binding so replayed records are not appended
                // twice.
                Reset();
                m_TimeLine.Channel = Channel;
                m_TimeLine.IsAllSections = m_IsAllSections;
                m_TimeLine.Section = oSection;

                for (int i = 0; i < Channel.Document.Fields.Count; i++)
                {
                    Ruler oRuler = m_HashRulers[Channel.Document.Fields[i].RulerName] as Ruler;
                    if (m_IsAllSections)
                    {
                        for (int iSec = 0; iSec < Channel.Sections.Count; iSec++)
                        {
                            for (int iRecord = 0; iRecord < Channel.Sections[iSec].Records.Count; iRecord++)
                            {
                                oRuler.AppendValue(Channel.Sections[iSec].Records[iRecord].m_values[i]);
                                m_TimeLine.AppendValue(Channel.Sections[iSec].Records[iRecord]);
                                Lines[i].Append(Channel.Sections[iSec].Records[iRecord].m_values[i], Channel.Sections[iSec].Records[iRecord].AbstractTime);
                            }
                        }
                    }
                    else
                    {
                        for (int iRecord = 0; iRecord < oSection.Records.Count; iRecord++)
                        {
                            oRuler.AppendValue(oSection.Records[iRecord].m_values[i]);
                            m_TimeLine.AppendValue(oSection.Records[iRecord]);
                            Lines[i].Append(oSection.Records[iRecord].m_values[i], oSection.Records[iRecord].AbstractTime);
                        }
                    }

                }
                // Nothing to subscribe to without a section.
                if (oSection == null)
                    return;
                // Each subscription here is undone by CancelBindSection; binding twice without
                // cancelling would run the handlers twice per record.
                oSection.OnDataArrival += new DataArrival(oSection_OnDataArrival);
                oSection.SelectedIndexChanged += new EventHandler(Section_SelectedIndexChanged);
            }
        }
        void Section_SelectedIndexChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Removing with a new delegate instance works because delegates compare equal by target
        /// and method.
        /// </summary>
        protected void CancelBindSection(garnoTra.BLL.Section oSection)
        {
           
            if (oSection == null)
                return;
            oSection.OnDataArrival -= new DataArrival(oSection_OnDataArrival);
            oSection.SelectedIndexChanged -= new EventHandler(Section_SelectedIndexChanged);
            // Leaves the graph without a current section until the Section setter assigns the next
            // one.
            m_Section = null;
         
        }

        /// <summary>
        /// Runs for each new record, on the device thread per the lock comment above; appends value
        /// i to field i's ruler and line, then repaints outside the lock. Records are skipped while
        /// the device is in batch mode, during which Draw shows progress instead of lines.
        /// </summary>
        void oSection_OnDataArrival(object sender, DeviceRecordEventArgs e)
        {
            if (e.m_Device.Mode == DeviceModes.BatchBegin)
                return;
            // Records arriving after the section was unbound are dropped.
            if (m_Section == null)
                return;
            lock (this)
            {
                for (int i = 0; i < Channel.Document.Fields.Count; i++)
                {
                    (m_HashRulers[Channel.Document.Fields[i].RulerName] as Ruler).AppendValue(e.m_Record.m_values[i]);
                    m_TimeLine.AppendValue(e.m_Record);
                    Lines[i].Append(e.m_Record.m_values[i], e.m_Record.AbstractTime);
                }
            }
            Invalidate();
        }


        #region  MEMBER VIEWER
        private Rectangle m_BoundsOld;
        /// <summary>
        /// Keeps the rectangle as it was before a bounds change.
        /// </summary>
        protected override void OnBeforeBoundsChange()
        {
            m_BoundsOld = m_Rect;
        }

        #endregion
        #region EVENTS
        /// <summary>
        /// Clicking a visible ruler makes it the selected one and repaints; every ruler is tested,
        /// so where rulers overlap the last match wins. Time line clicks are passed on to the time
        /// line.
        /// </summary>
        public override bool OnMouseDown(MouseEventArgs e)
        {
            HitTestCode eHit = HitTest(e.Location);
            if (eHit == HitTestCode.Ruler)
            {
                for (int i = 0; i < m_Rulers.Count; i++)
                {
                    if (m_Rulers[i].Visible && m_Rulers[i].PtOverMe(e.Location) && m_SelectedRulerIndex != i)
                    {
                        m_SelectedRulerIndex = i;
                        Invalidate();
                    }
                }
            }
            else if (eHit == HitTestCode.TimeLine)
            {
                m_TimeLine.OnMouseDown(e);
            }
            return base.OnMouseDown(e);
        }

        public override bool OnMouseMove(MouseEventArgs e)
        {
            // Forwarded on every move so the time line can track drags.
            m_TimeLine.OnMouseMove(e);
            if (m_IsAllSections)
            {
                // In all-sections mode the time line decides the section; each move assigns it,
                // which rebinds and replays records.
                this.Section = m_TimeLine.Section;
            }
                
            return base.OnMouseMove(e);
        }
        /// <summary>
        /// Right and Left move the selected record by one, or with Ctrl by a tenth of the section's
        /// record count, clamped to the section's ends or, in all-sections mode, continuing into
        /// the next or previous section; Delete clears the selection. No move happens while nothing
        /// is selected (index -1).
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            // Without a section (none recorded yet, or a download running) there is no cursor.
            if (m_Section == null)
                return base.OnKeyDown(e);
            if (e.KeyCode == Keys.Right)
            {
                if (m_Section.SelectedIndex >= 0)
                {
                    int iMove = 1;
                    if (e.Control)
                    {
                        // Integer tenth: 250 records move 25; fewer than 10 records move 0.
                        iMove = m_Section.Records.Count / 10;

                    }
                    // Example: 100 records, index 95, Ctrl+Right gives a move of 10; 105 passes
                    // the last index 99, so the move is cut to 4 and the index ends at 99.
                    if (m_Section.SelectedIndex + iMove > (m_Section.Records.Count - 1))
                    {	//check all sections
                        if (m_IsAllSections)
                        {
                            //find next section
                            for (int i = 0; i < Channel.Sections.Count; i++)
                            {
                                if (m_Section == Channel.Sections[i])
                                {
                                    //next section record
                                    if (i < Channel.Sections.Count - 1)
                                    {
                                        // The setter rebinds, so m_Section now names the next
                                        // section and the move below adds 0 to its first-record
                                        // index.
                                        Section = Channel.Sections[i + 1];
                                        Section.SelectedIndex = 0;
                                        m_TimeLine.Section = Section;
                                        // The index is set already; an index the section
                                        // held before raises no change, so this repaints.
                                        iMove = 0;
                                        Invalidate();
                                        break;
                                    }
                                    else
                                        iMove = m_Section.Records.Count - 1 - m_Section.SelectedIndex;
                                }
                            }
                        }
                        else
                        {
                            iMove = m_Section.Records.Count - 1 - m_Section.SelectedIndex;
                        }
                    }

                    // Applies to the new section when one was switched to, with a move of 0.
                    m_Section.SelectedIndex += iMove;
                }
            }
            else if (e.KeyCode == Keys.Left)
            {
                if (m_Section.SelectedIndex >= 0)
                {
                    int iMove = 1;
                    if (e.Control)
                    {
                        iMove = m_Section.Records.Count / 10;

                    }
                    // Example: index 3, Ctrl+Left on 100 records gives a move of 10; 3 - 10 < 0,
                    // so the move becomes 3 and the index ends at 0.
                    if (m_Section.SelectedIndex - iMove < 0)
                    {	//check all sections
                        if (m_IsAllSections)
                        {
                            //find previous section
                            for (int i = 0; i < Channel.Sections.Count; i++)
                            {
                                if (m_Section == Channel.Sections[i])
                                {
                                    //previous section record
                                    if (i > 0)
                                    {
                                        Section = Channel.Sections[i - 1];
                                        // Entering the previous section lands on its last record.
                                        Section.SelectedIndex = Channel.Sections[i - 1].Records.Count - 1;
                                        m_TimeLine.Section = Section;
                                        iMove = 0;
                                        Invalidate();
                                        break;
                                    }
                                    else
                                        iMove = m_Section.SelectedIndex;
                                }
                            }
                        }
                        else
                        {
                            iMove = m_Section.SelectedIndex;
                        }
                    }
                    m_Section.SelectedIndex -= iMove;
                }
            }
            else if (e.KeyCode == Keys.Delete)
            {
                // Index -1 hides the cursor and record labels in Draw.
                m_Section.SelectedIndex = -1;
            }
            return base.OnKeyDown(e);
        }
        public override bool OnMouseUp(MouseEventArgs e)
        {
            m_TimeLine.OnMouseUp(e);
            return base.OnMouseUp(e);
        }
        public override bool OnMouseClick(MouseEventArgs e)
        {
            return base.OnMouseClick(e);
        }

        /// <summary>
        /// Maps a time to a section and record: the first section whose last record is at or after
        /// the time is taken and the index estimated from even spacing; a time past every section
        /// selects the last record of the last section. Returns -1 without a channel or sections or
        /// when that record is already selected, otherwise the index after making its section
        /// current; it expects every section to hold at least one record and a current section to
        /// be set.
        /// </summary>
        private int SeekRecord(float fTime)
        {
            int iSection;
            int iRecord = -1;
            if (Channel == null)
                return -1;
            if (Channel.Sections.Count < 1)
                return -1;
            // Times before zero are treated as zero.
            if (fTime < 0)
                fTime = 0;

            for (iSection = 0; iSection < Channel.Sections.Count; iSection++)
            {
                if (fTime <= Channel.Sections[iSection].Records[Channel.Sections[iSection].Records.Count - 1].AbstractTime)
                {
                    // Average time per record in this section, assuming even spacing. Example:
                    // first record at 10 s, last at 20 s, 11 records gives 1 s per record. A
                    // section with one record has no spacing (NaN) and takes its only record.
                    float fOneTime = (Channel.Sections[iSection].Records[Channel.Sections[iSection].Records.Count - 1].AbstractTime - Channel.Sections[iSection].Records[0].AbstractTime) / (Channel.Sections[iSection].Records.Count - 1);
                    // Rounds to the nearest record; with 1 s spacing and first record at 10 s,
                    // fTime 13.6 gives index 4. A time in the gap before this section takes its
                    // first record.
                    iRecord = (fOneTime > 0) ? Math.Max(0, (int)((fTime - Channel.Sections[iSection].Records[0].AbstractTime) / fOneTime + 0.5f)) : 0;
                    break;
                }
            }
            // The loop ran off the end, so the time lies after all sections.
            if (iSection == Channel.Sections.Count)
            {
                iSection--;
                iRecord = Channel.Sections[iSection].Records.Count - 1;
            }

            if (Section.SelectedIndex == iRecord && Section == Channel.Sections[iSection])
                return -1;

            // The target section's index is set before the switch and again on the now-current
            // section.
            Channel.Sections[iSection].SelectedIndex = iRecord;
            if (Section != Channel.Sections[iSection])
            {
                Section = Channel.Sections[iSection];
            }
            Section.SelectedIndex = iRecord;
            m_TimeLine.Section = Section;
            return iRecord;
        }

        /// <summary>
        /// A left double-click in the work area turns the x position into a time; in all-sections
        /// mode SeekRecord may switch section first, then the current section's FindRecordByTime
        /// selects the matching record. Always reports the event handled.
        /// </summary>
        public override bool OnMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && HitTest(e.Location) == HitTestCode.Client)
            {
                float fValue = m_TimeLine.GetValueByPos(e.X);
                if (m_IsAllSections && SeekRecord(fValue) != -1)
                {
                    Invalidate();
                }

                if (m_Section != null)
                {
                    int iRecord = m_Section.FindRecordByTime(fValue);
                    if (iRecord != -1 && iRecord != m_Section.SelectedIndex)
                    {
                        Section.SelectedIndex = iRecord;
                        Invalidate();
                    }
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Order decides overlaps: the work area wins over rulers, rulers over the time line;
        /// hidden rulers never match.
        /// </summary>
        public HitTestCode HitTest(Point oPt)
        {
            if (m_WorkArea.Contains(oPt))
                return HitTestCode.Client;
            foreach (Ruler oRuler in m_Rulers)
            {
                if (oRuler.Visible && oRuler.PtOverMe(oPt))
                    return HitTestCode.Ruler;
            }
            if (m_TimeLine.PtOverMe(oPt))
                return HitTestCode.TimeLine;
            return HitTestCode.Other;
        }

        #region BOUNDS
        /// <summary>
        /// When unzoomed horizontally the virtual rectangle is made to follow the work area;
        /// Recalculate then computes the new work area and syncs again.
        /// </summary>
        protected override void OnBoundsChanged()
        {
            if (m_dScalX == 1)
            {
                if (m_VirtualRect.IsEmpty)
                    m_VirtualRect = m_WorkArea;
                else if (!m_VirtualRect.Equals(m_WorkArea))
                    m_VirtualRect = m_WorkArea;
            }
            Recalculate();

        }


        /// <summary>
        /// Lays out visible rulers 55 pixels wide, even indexes left and odd right, sets the work
        /// area between them, then places rulers and the time line along the virtual rectangle.
        /// Example: visible rulers at indexes 0, 1 and 2 in bounds 600 wide give two left (work
        /// area X 110) and one right (right edge 545), so the work area is 435 wide.
        /// </summary>
        private void Recalculate()
        {
            int iLeftCount = 0;
            int iRightCount = 0;

            for (int i = 0; i < m_Rulers.Count; i++)
            {
                if (m_Rulers[i].Visible)
                {
                    // Parity uses the index in m_Rulers, not among visible rulers, so hiding
                    // rulers can leave the sides uneven.
                    if ((i % 2) == 0)
                    {
                        m_Rulers[i].Align = RulerAlign.Left;
                        iLeftCount++;

                    }
                    else
                    {
                        m_Rulers[i].Align = RulerAlign.Right;
                        iRightCount++;
                    }
                }
            }

            int iLeft = iLeftCount * 55;
            int iRight = this.Bounds.Right - iRightCount * 55;

            int iPos = iLeftCount * 55 ;
            int iPos_Right = this.Bounds.Right - iRightCount * 55 ;

            // Bounds height less the bottom margin and the 15-pixel time line band.
            int iHeight = this.Bounds.Height - BottomMargin-15;

            // Taken before the work area changes: if the virtual rectangle matched the old work
            // area it is resynced to the new one, otherwise a pan is kept.
            bool NeedReset = m_VirtualRect.Equals(m_WorkArea);
            m_WorkArea.X = iLeft;
            m_WorkArea.Width = iRight - iLeft;
            m_WorkArea.Y = TopMargin;
            m_WorkArea.Height = iHeight - TopMargin;  
            if (m_dScalX == 1)
            {
                if (m_VirtualRect.IsEmpty)
                    m_VirtualRect = m_WorkArea;
                else if (NeedReset)
                    m_VirtualRect = m_WorkArea;
            }

            for (int i = 0; i < m_Rulers.Count; i++)
            {
                if (m_Rulers[i].Visible)
                {
                    if (m_Rulers[i].Align == RulerAlign.Left)
                    {
                        // Left rulers are stacked from the work area outward: with two, the first
                        // sits at 55 and the second at 0.
                        iPos -= 55;
                        // Rulers span the virtual rectangle's height so vertical zoom and pan
                        // stretch and shift their scales.
                        m_Rulers[i].Move(iPos, m_VirtualRect.Top, 55, m_VirtualRect.Height);
                    }
                    else
                    {
                        m_Rulers[i].Move(iPos_Right, m_VirtualRect.Top, 55, m_VirtualRect.Height);
                        iPos_Right += 55;
                    }
                }
            }
     
            // The time line spans the virtual rectangle horizontally, so horizontal zoom stretches
            // the time axis.
            m_TimeLine.Move(m_VirtualRect.Left, this.Bounds.Bottom - BottomMargin - 15, m_VirtualRect.Width, 15);
        }
        #endregion


        #region  DRAW
        /// <summary>
        /// Paints under the lock so device-thread appends do not interleave: background, rulers,
        /// time line, work area, then inside a clip either batch progress or grid, lines and value
        /// labels, and after the clip the time label and dotted cursor line at the selected record.
        /// </summary>
        public override void Draw(Graphics g)
        {
            lock (this)
            {
                g.FillRectangle(Brushes.White, m_Rect);

                int iIndex = 0;
                foreach (Ruler oRuler in m_Rulers)
                {
                    if (oRuler.Visible)
                        oRuler.Draw(g, new Rectangle(oRuler.Bounds.Left, m_WorkArea.Top,oRuler.Bounds.Width, m_WorkArea.Height), iIndex == m_SelectedRulerIndex);

                    iIndex++;
                }
                m_TimeLine.Draw(g, new Rectangle(m_WorkArea.Left, m_TimeLine.Bounds.Top, m_WorkArea.Width, m_TimeLine.Bounds.Height));
                g.FillRectangle(SystemBrushes.Info, m_WorkArea);

                RectangleF rectOld = g.ClipBounds;
                g.SetClip(m_WorkArea);
                // A live device in batch mode shows a progress bar in place of data. Example:
                // Percent 40 on a bar 300 wide fills 120 pixels.
                if (!Channel.Document.IsFromFile && Channel.Document.DeviceMode == DeviceModes.BatchBegin)
                {
                    Rectangle rcP = new Rectangle(m_WorkArea.Left + 40, m_WorkArea.Top + (m_WorkArea.Height - 30) / 2, m_WorkArea.Width - 80, 30);
                    StringFormat oSf = new StringFormat();
                    oSf.Alignment = StringAlignment.Center;
                    oSf.LineAlignment = StringAlignment.Center;
                    Brush oBrushG = new SolidBrush(Color.FromArgb(200, Color.YellowGreen));
                    g.DrawRectangle(Pens.Black, rcP);
                    g.FillRectangle(oBrushG, new Rectangle(rcP.Left, rcP.Top, rcP.Width * Channel.Document.Percent / 100, rcP.Height));
                    g.DrawString(String.Format("{0}%", Channel.Document.Percent), SystemFonts.MessageBoxFont, Brushes.Black, rcP, oSf);
                    // Moves the box up one bar height so the status text sits above the bar.
                    rcP.Offset(0, -rcP.Height);

                    g.DrawString((Channel.Device.BatchStatus == BatchStatusEnum.Cacheging) ? Resources.TxtReceiving : Resources.TxtProcessing, SystemFonts.MessageBoxFont, Brushes.Black, rcP, oSf);

                    
                    oBrushG.Dispose();
                    oSf.Dispose();
                }
                else
                {
                    Pen oPen = new Pen(Color.FromArgb(240, 240, 240));

                    // Needs at least one ruler, since the selected index is used directly.
                    if (m_Rulers[m_SelectedRulerIndex].Visible)
                    {
                        m_Rulers[m_SelectedRulerIndex].DrawGrid(m_WorkArea, g, oPen);
                    }
                    oPen.Dispose();

                    for (int i = 0; i < Lines.Count; i++)
                    {
                        if (Lines[i].Field.Style.IsShow)
                        {
                            DrawLine(Lines[i], g);

                        }
                    }
                    // Builds one label per shown field where its value at the selected record
                    // meets the cursor, keeping only points inside the work area.
                    if (m_Section != null && m_Section.SelectedIndex != -1)
                    {
                        //draw record cursor
                        float x = m_TimeLine.GetX(m_Section.SelectedRecord.AbstractTime);
                        List<BiaoZhu> liBiaoZhu = new List<BiaoZhu>();
                        for (int i=0;i<Lines.Count;i++)
                        {
                            if (Lines[i].Field.Style.IsShow)
                            {
                                int y = Lines[i].Ruler.GxtToWnd(m_Section.Records[m_Section.SelectedIndex].m_values[i]);
                                if (m_WorkArea.Contains((int)x, y))
                                {
                                    BiaoZhu oBiaoZhu = new BiaoZhu(m_Ctrl, new Point((int)x, y), Color.LightGray);
                                    oBiaoZhu.ValueString = Lines[i].Field.Name + ":  " + m_Section.Records[m_Section.SelectedIndex].m_values[i].ToString(Lines[i].Field.Format) + Lines[i].Field.Units;
                                    liBiaoZhu.Add(oBiaoZhu);
                                }
                            }
                        }
                        // The longest text by character count sizes every label, so all boxes
                        // share one width and height.
                        String strMax = String.Empty;
                        foreach(BiaoZhu oBiaoZhu in liBiaoZhu)
                        {
                            if (oBiaoZhu.ValueString.Length > strMax.Length)
                                strMax = oBiaoZhu.ValueString;
                        }
                        StringFormat strFormat = new StringFormat();
                        Font oFont = new Font(SystemFonts.DefaultFont.FontFamily, 10, FontStyle.Regular);

                        strFormat.Alignment = StringAlignment.Near;
                        strFormat.LineAlignment = StringAlignment.Center;
                        strFormat.SetTabStops(40, new float[]{20, 20});
                        SizeF oStringSize = g.MeasureString(strMax, oFont, 500, strFormat);
                        strFormat.Dispose();
                        oFont.Dispose();

                        foreach (BiaoZhu oBiaoZhu in liBiaoZhu)
                        {
                            // Each box goes 40 pixels right of and 55 above its point, and flips
                            // to the left of the point if it would cross the work area's right
                            // edge.
                            oBiaoZhu.Move(oBiaoZhu.Org.X+40, oBiaoZhu.Org.Y - 55, (int)oStringSize.Width+4, (int)oStringSize.Height+4);
                            if (m_WorkArea.Right < oBiaoZhu.Bounds.Right)
                                oBiaoZhu.Move(oBiaoZhu.Org.X - 40 - (int)oStringSize.Width, oBiaoZhu.Org.Y - 55, (int)oStringSize.Width + 4, (int)oStringSize.Height + 4);
                        }
                        // Labels are drawn sorted and spread so they do not overlap, and disposed
                        // since each holds its own font.
                        foreach (BiaoZhu oBiaoZhu in SortBiaoZhu(liBiaoZhu))
                        {
                            oBiaoZhu.Draw(g);
                            oBiaoZhu.Dispose();
                        }
                    }
                }
                g.SetClip(rectOld);
                // Runs after the clip is restored so the time line cursor below the work area is
                // painted too.
                if (m_Section != null && m_Section.SelectedIndex != -1)
                {
                    //draw record cursor
                    float x = m_TimeLine.GetX(m_Section.SelectedRecord.AbstractTime);
                    if (x >= m_WorkArea.Left && x <= m_WorkArea.Right)
                    {
                        BiaoZhu oBiaoZhu = new BiaoZhu(m_Ctrl, new Point((int)x, m_WorkArea.Bottom));
                        // AbstractTime is in seconds; rounded to hundredths and turned into
                        // milliseconds here for formatting, so the fraction never rounds to 0 or 1.
                        TimeSpan oSp = new TimeSpan(0, 0, 0, 0, (int)Math.Round(m_Section.SelectedRecord.AbstractTime*100)*10);

                        // Example: 3725.46 s gives 3725460 ms, which formats as 1:02:05 here and
                        // gets ".46" below.
                        String strXTime = String.Empty;
                        if (oSp.TotalHours >= 1)
                            strXTime = String.Format("{0}:{1:00}:{2:00}", (int)(oSp.TotalHours), oSp.Minutes, oSp.Seconds);
                        else if (oSp.Minutes > 0)
                            strXTime = String.Format("{0}:{1:00}", oSp.Minutes, oSp.Seconds);
                        else
                            strXTime = String.Format("{0}", oSp.Seconds);

                        if (oSp.Milliseconds > 0)
                        {
                            // 460 ms becomes 0.46 and, with the leading zero removed, ".46";
                            // trailing zeros are dropped by the format, so 500 ms gives ".5".
                            strXTime += ((float)oSp.Milliseconds / 1000).ToString("#0.##").Replace("0.", ".");
                        }

                        oBiaoZhu.ValueString = strXTime;
                        oBiaoZhu.Move(new Rectangle((int)x, m_WorkArea.Bottom - 20, oBiaoZhu.GetStringWidth(g), 20));
                        oBiaoZhu.Draw(g);
                        if (m_IsAllSections)
                        {
                            // In all-sections mode the section name is drawn just left of the
                            // cursor, right-aligned to it.
                            oBiaoZhu.ValueString = Section.Name + " ";
                            oBiaoZhu.Move(new Rectangle((int)x - oBiaoZhu.GetStringWidth(g), m_WorkArea.Bottom - 20, oBiaoZhu.GetStringWidth(g), 20));
                            oBiaoZhu.Draw(g);
                        }
                        oBiaoZhu.Dispose();

                        Pen p = new Pen(Color.Blue, 0.5f);
                        p.DashStyle = DashStyle.Dot;
                        g.DrawLine(p, x, m_WorkArea.Top, x, m_WorkArea.Bottom);
                        p.Dispose();

                        m_TimeLine.DrawCursor(g, (int)x);
                    }

                }
            }
        }
        #endregion



        /// <summary>
        /// Insertion-sorts labels by origin Y ascending, with equal Y kept in input order, then
        /// walks down and moves any label whose top is at or above the previous bottom to 5 pixels
        /// below it. Example: two labels 20 high at tops 100 and 110 end at tops 100 and 125. An
        /// empty list is returned as given.
        /// </summary>
        private List<BiaoZhu> SortBiaoZhu(List<BiaoZhu> oLst)
        {
            List<BiaoZhu> liNew = new List<BiaoZhu>();
            // The first label is seeded here and the loop inserts the others.
            if (oLst.Count > 0)
                liNew.Add(oLst[0]);
            else
                return oLst;
            for (int n = 1; n < oLst.Count; n++)
            {
                BiaoZhu oBiaoZhu = oLst[n];
                int i = liNew.Count-1;
                // Steps back while the new label's origin is above; the break stops at the front
                // of the list.
                while (oBiaoZhu.Org.Y < liNew[i].Org.Y)
                {
                    i--;
                    if (i == -1)
                        break;
                }
                liNew.Insert(i+1, oBiaoZhu);
            }
            BiaoZhu oPre = liNew[0];
            for (int i = 1; i < liNew.Count; i++)
            {
                if (liNew[i].Bounds.Top <= oPre.Bounds.Bottom)
                    liNew[i].Move(liNew[i].Bounds.X, oPre.Bounds.Bottom + 5, liNew[i].Width, liNew[i].Height);
                oPre = liNew[i];
            }
            return liNew;
        }

        /// <summary>
        /// Joins consecutive values into segments using the time line for x and the field's ruler
        /// for y; a segment is drawn when either end is in the work area or it spans the whole
        /// width, and the clip set by Draw trims what lies outside. Fewer than two values draw
        /// nothing.
        /// </summary>
        private void DrawLine(GraphFieldLine oLine, Graphics g)
        {
            if (oLine.Values.Count <= 1)
                return;
            Point oPre = new Point((int)m_TimeLine.GetX(oLine.Values[0].Time), oLine.Ruler.GxtToWnd(oLine.Values[0].Value));
            for (int i = 1; i < oLine.Values.Count; i++)
            {
                Point oCur = new Point((int)m_TimeLine.GetX(oLine.Values[i].Time), oLine.Ruler.GxtToWnd(oLine.Values[i].Value));
                // Zero-length segments, common when zoomed out, are skipped.
                if (oCur.X != oPre.X || oCur.Y != oPre.Y)
                {
                    if (m_WorkArea.Contains(oPre) || m_WorkArea.Contains(oCur))
                    {
                        Pen oPen = new Pen(oLine.Field.Style.Color, oLine.Field.Style.Thick);
                        g.DrawLine(oPen, oPre, oCur);
                        oPen.Dispose();
                    }
                    else if (oPre.X <= m_WorkArea.Left && oCur.X >= m_WorkArea.Right)
                    {
                        Pen oPen = new Pen(oLine.Field.Style.Color, oLine.Field.Style.Thick);
                        g.DrawLine(oPen, oPre, oCur);
                        oPen.Dispose();
                    }

                }
                // The end point advances even when a segment was skipped, so the next segment
                // starts from the true previous value.
                oPre = oCur;
            }
        }

        #region public
        /// <summary>
        /// Rulers refresh their visibility, then layout runs again because the visible count
        /// changes the work area.
        /// </summary>
        public void ResetRulerVisible()
        {
            foreach (Ruler oRuler in this.m_Rulers)
            {
                oRuler.UpdateVisible();
            }
            Recalculate();
        }

        /// <summary>
        /// 100 pixels plus the width of each visible ruler as last laid out; three 55-pixel rulers
        /// give 265 by 100.
        /// </summary>
        public Size CalculateMinSize()
        {
            int width = 100;
          
            foreach (Ruler oRuler in this.m_Rulers)
            {
                if (oRuler.Visible)
                {
                    width += oRuler.Bounds.Width;
                }
            }
            
            return new Size(width, 100);
        }

        /// <summary>
        /// Enlarges by 10% around the point, or the work area's centre when the point is outside.
        /// Example: virtual left 100 and point x 300 give an offset of 200, the left moves to 80,
        /// and the point's offset grows to 220, keeping it at 300.
        /// </summary>
        public void ZoomIn(Point pt)
        {
            if (!m_WorkArea.Contains(pt))
                pt = new Point(m_WorkArea.Left + m_WorkArea.Width / 2, m_WorkArea.Top + m_WorkArea.Height / 2);
            m_dScalX *= 1.1;
            m_dScalY *= 1.1;
            int x = pt.X-m_VirtualRect.Left;
            int y = pt.Y - m_VirtualRect.Top;
            m_VirtualRect.X = m_VirtualRect.X-(int)(x * 0.1f);
            m_VirtualRect.Y = m_VirtualRect.Y-(int)(y * 0.1f);
            // Size is always rebuilt from the work area and the running scale, not from the
            // previous virtual size.
            m_VirtualRect.Width = (int)(m_WorkArea.Width * m_dScalX);
            m_VirtualRect.Height = (int)(m_WorkArea.Height * m_dScalY);
            Recalculate();
        }

        /// <summary>
        /// Shrinks by 10% around the point with the scale floored at 0.01; one ZoomIn followed by
        /// one ZoomOut leaves a scale of 0.99, not 1.
        /// </summary>
        public void ZoomOut(Point pt)
        {
            if (!m_WorkArea.Contains(pt))
                pt = new Point(m_WorkArea.Left +m_WorkArea.Width / 2 , m_WorkArea.Top + m_WorkArea.Height / 2);
            m_dScalX *= 0.9;
            m_dScalY *= 0.9;
            if (m_dScalX <= 0.01f)
                m_dScalX = 0.01f;
            if (m_dScalY <= 0.01f)
                m_dScalY = 0.01f;
            int x = pt.X - m_VirtualRect.Left;
            int y = pt.Y - m_VirtualRect.Top;
            m_VirtualRect.X = m_VirtualRect.X+(int)(x * 0.1f);
            m_VirtualRect.Y = m_VirtualRect.Y+(int)(y * 0.1f);
            m_VirtualRect.Width = (int)(m_WorkArea.Width * m_dScalX);
            m_VirtualRect.Height = (int)(m_WorkArea.Height * m_dScalY);
            Recalculate();
        }

        /// <summary>
        /// Zooms so the given rectangle, clipped to the work area, fills the work area. The x
        /// factor is limited so m_dScalX does not pass the ratio of the time line's maximum width
        /// to the work area width, and m_dScalY is capped at 1000. Example: work area 400 wide and
        /// rectangle 100 wide give a factor of 4; with scale 1 and a limit of 10 the scale becomes
        /// 4.
        /// </summary>
        public void ZoomByRect(Rectangle rc)
        {
            if (!m_WorkArea.IntersectsWith(rc))
                return;
            if (rc.Left < m_WorkArea.Left)
                rc.X = m_WorkArea.Left;
            if (rc.Top < m_WorkArea.Top)
                rc.Y = m_WorkArea.Top;
            if (rc.Right > m_WorkArea.Right)
                rc.Width = m_WorkArea.Right-rc.X;
            if (rc.Bottom > m_WorkArea.Bottom)
                rc.Height = m_WorkArea.Bottom -rc.Top;
            double dScalTmpX = (double)m_WorkArea.Width / (double)rc.Width;
            double dScalTmpY = (double)m_WorkArea.Height / (double)rc.Height;

            double xMax= (double)(m_TimeLine.GetMaxWidth(m_WorkArea))/(double)m_WorkArea.Width;
            if (m_dScalX == xMax)
            {
                dScalTmpX = xMax/m_dScalX;
            }
            else if (m_dScalX * dScalTmpX > xMax)
            {
                dScalTmpX = xMax / m_dScalX;
                m_dScalX = xMax;
            }
            else
            {
                // Virtual width over rectangle width equals the old scale times the factor while
                // the virtual width is work width times scale.
                m_dScalX = (double)m_VirtualRect.Width / (double)rc.Width;
            }

            if (m_dScalY * dScalTmpY >= 1000)
            {
                dScalTmpY = 1000 / m_dScalY;
                m_dScalY = 1000;
            }
            else
            {
                m_dScalY = (double)m_VirtualRect.Height / (double)rc.Height;
            }
            
            // Rectangle offset from the virtual origin, scaled and subtracted from the work area
            // origin so the rectangle's top-left lands on the work area's.
            int x=rc.X-m_VirtualRect.X;
            int y=rc.Y-m_VirtualRect.Y;
            m_VirtualRect.X = m_WorkArea.X - (int)(x * dScalTmpX);
            m_VirtualRect.Y = m_WorkArea.Y - (int)(y * dScalTmpY);
            
            m_VirtualRect.Width = (int)(m_VirtualRect.Width * dScalTmpX);
            m_VirtualRect.Height = (int)(m_VirtualRect.Height * dScalTmpY);
            Recalculate();
        }

        public void ZoomReset()
        {
            // Restores the unzoomed state in which later layouts keep the virtual rectangle on the
            // work area.
            m_VirtualRect = m_WorkArea;
            m_dScalX = 1;
            m_dScalY = 1;
            Recalculate();
        }

        /// <summary>
        /// Pans by pixel offsets with scale unchanged; while m_dScalX is 1, a later bounds change
        /// resyncs the virtual rectangle and drops the pan.
        /// </summary>
        public void ZoomMove(int x, int y)
        {
            m_VirtualRect.X += x;
            m_VirtualRect.Y += y;
            this.Recalculate();
        }
        #endregion
    }

    /// <summary>
    /// One label: a text box tied by a leader line to an origin point, filled in its colour at half
    /// opacity; it holds its own font, so Dispose after drawing.
    /// </summary>
    internal class BiaoZhu : BaseGraphItem,IDisposable
    {
        private float _value = 0;
        Font FontText = new System.Drawing.Font(SystemFonts.DefaultFont.FontFamily, 10, FontStyle.Regular);
        private Point ptOrg = new Point(0,0);
        public Point Org
        {
            get
            {
                return ptOrg;
            }
        }

        string _ValueString = String.Empty;
        public String ValueString
        {
            get
            {
                return _ValueString;
            }
            set
            {
                _ValueString = value;
            }
        }

        public float Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public BiaoZhu(Control oCtrl)
            : base(oCtrl)
        {
        }

        public BiaoZhu(Control oCtrl,Point oPt)
            : base(oCtrl)
        {
            ptOrg = oPt;
        }

        /// <summary>
        /// Fill colour when no colour is given to the constructor.
        /// </summary>
        Color m_Clr = System.Drawing.Color.Green;
		
        public BiaoZhu(Control oCtrl, Point oPt,Color oColor)
            : base(oCtrl)
        {
            ptOrg = oPt;
            m_Clr = oColor;
        }

        /// <summary>
        /// Width of the text in the label's font plus one pixel, used to size the box.
        /// </summary>
        public int GetStringWidth(Graphics g)
        {
            return (int)(g.MeasureString(ValueString, FontText).Width) + 1;
        }

        /// <summary>
        /// Draws the leader line from the origin to the box's nearer bottom corner, bottom-left
        /// when the origin is left of the box and bottom-right otherwise, then the translucent
        /// fill, border and text centred vertically.
        /// </summary>
        public override void Draw(Graphics g)
        {
            Brush oBrush = new SolidBrush(Color.FromArgb(128, m_Clr));
            StringFormat strFormat = new StringFormat();
            strFormat.Alignment = StringAlignment.Near;
            strFormat.LineAlignment = StringAlignment.Center;
            strFormat.SetTabStops(20, new float[] { 20, 20 });
            if (this.Org.X < this.Bounds.Left)
                g.DrawLine(Pens.LightGray, ptOrg, new Point(this.m_Rect.Left, this.m_Rect.Bottom));
            else
                g.DrawLine(Pens.LightGray, ptOrg, new Point(this.m_Rect.Right, this.m_Rect.Bottom));

            g.FillRectangle(oBrush, this.m_Rect);
            g.DrawRectangle(Pens.LightGray, m_Rect);
            g.DrawString(ValueString, FontText, Brushes.Black, m_Rect, strFormat);
            base.Draw(g);
            strFormat.Dispose();
            oBrush.Dispose();
        }



        /// <summary>
        /// Releases only the label's font.
        /// </summary>
        public void Dispose()
        {
            FontText.Dispose();
        }
    }
}
