using System;
using System.Drawing;
using System.Windows.Forms;
using garnoTra.BLL;

namespace garnoTra.Graph
{
    /// <summary>
    /// Time axis in record AbstractTime seconds. JsGraph moves it to the zoomed virtual rectangle,
    /// so GetX and GetValueByPos follow zoom and pan.
    /// </summary>
    internal class TimeLine : BaseGraphItem
    {
        /// <summary>
        /// Tick steps in seconds; past a day the step is a whole number of days.
        /// </summary>
        private static readonly double[] TickSteps = { 0.1, 0.2, 0.5, 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600, 7200, 10800, 21600, 43200, 86400 };

        /// <summary>
        /// Least distance between two labelled ticks, room for an "h:mm:ss" label.
        /// </summary>
        private const int TickSpace = 60;

        private Channel m_Channel = null;
        private Section m_Section = null;
        private bool m_IsAllSections = false;
        private bool m_bEmpty = true;
        private float m_fMin = 0;
        private float m_fMax = 0;
        private bool m_bTracking = false;
        private static Font FontText = new Font(SystemFonts.DefaultFont.FontFamily, 7, FontStyle.Regular);

        public TimeLine(Control oCtrl) : base(oCtrl)
        {
        }

        public Channel Channel
        {
            get { return m_Channel; }
            set { m_Channel = value; }
        }

        public Section Section
        {
            get { return m_Section; }
            set { m_Section = value; }
        }

        public bool IsAllSections
        {
            get { return m_IsAllSections; }
            set { m_IsAllSections = value; }
        }

        public void Reset()
        {
            m_bEmpty = true;
            m_fMin = 0;
            m_fMax = 0;
        }

        public void AppendValue(Record oRecord)
        {
            if (m_bEmpty || oRecord.AbstractTime < m_fMin)
                m_fMin = oRecord.AbstractTime;
            if (m_bEmpty || oRecord.AbstractTime > m_fMax)
                m_fMax = oRecord.AbstractTime;
            m_bEmpty = false;
        }

        /// <summary>
        /// Seconds shown across Bounds; an empty or single-record range counts as one second.
        /// </summary>
        private float Span
        {
            get { return (m_fMax > m_fMin) ? m_fMax - m_fMin : 1; }
        }

        /// <summary>
        /// The first time maps to the left column of Bounds and the last to its right column.
        /// </summary>
        public float GetX(float fTime)
        {
            return m_Rect.Left + (fTime - m_fMin) * (m_Rect.Width - 1) / Span;
        }

        public float GetValueByPos(int x)
        {
            return m_fMin + (x - m_Rect.Left) * Span / (m_Rect.Width - 1);
        }

        /// <summary>
        /// At the widest zoom the work area shows ten record intervals of the section (one second
        /// when it has none). Example: 100 s of 2 s records on a 500 wide work area gives 2500.
        /// Never below the work area's width.
        /// </summary>
        public int GetMaxWidth(Rectangle rcWork)
        {
            float fInterval = 1;
            if (m_Section != null && m_Section.TimeValue > 0)
                fInterval = m_Section.TimeValue / 1000f;
            double dWidth = rcWork.Width * (double)Span / (10 * fInterval);
            return (int)Math.Max(rcWork.Width, dWidth);
        }

        /// <summary>
        /// Same form as RecordListView's time column: h:mm:ss with hours past 24, plus any
        /// fraction. Example: 3725.5 s gives "1:02:05.5".
        /// </summary>
        private static string FormatTime(double dTime)
        {
            TimeSpan oSpan = new TimeSpan(0, 0, 0, 0, (int)Math.Round(dTime * 100) * 10);
            string sText = string.Format("{0:#0}:{1:00}:{2:00}", (int)oSpan.TotalHours, oSpan.Minutes, oSpan.Seconds);
            if (oSpan.Milliseconds > 0)
                sText += ((float)oSpan.Milliseconds / 1000).ToString("#0.##").Replace("0.", ".");
            return sText;
        }

        /// <summary>
        /// Draws the axis line with labelled ticks for the part rc of Bounds that lies under the
        /// work area.
        /// </summary>
        public void Draw(Graphics g, Rectangle rc)
        {
            g.DrawLine(Pens.Black, rc.Left, rc.Top, rc.Right, rc.Top);
            // A virtual width of one column has no time scale to label.
            if (m_Rect.Width <= 1)
                return;
            double dPixPerSec = (m_Rect.Width - 1) / (double)Span;
            double dStep = Math.Ceiling(TickSpace / dPixPerSec / 86400) * 86400;
            foreach (double dNice in TickSteps)
            {
                if (dNice * dPixPerSec >= TickSpace)
                {
                    dStep = dNice;
                    break;
                }
            }

            StringFormat oSf = new StringFormat();
            oSf.Alignment = StringAlignment.Center;
            long nFirst = (long)Math.Ceiling(Math.Max(0, GetValueByPos(rc.Left)) / dStep);
            long nLast = (long)Math.Floor(GetValueByPos(rc.Right) / dStep);
            for (long n = nFirst; n <= nLast; n++)
            {
                float x = GetX((float)(n * dStep));
                g.DrawLine(Pens.Black, x, rc.Top, x, rc.Top + 3);
                g.DrawString(FormatTime(n * dStep), FontText, Brushes.Black, x, rc.Top + 3, oSf);
            }
            oSf.Dispose();
        }

        /// <summary>
        /// Marks the record cursor's time with a small triangle on the axis.
        /// </summary>
        public void DrawCursor(Graphics g, int x)
        {
            Point[] pts = { new Point(x, m_Rect.Top), new Point(x - 4, m_Rect.Top + 6), new Point(x + 4, m_Rect.Top + 6) };
            g.FillPolygon(Brushes.Blue, pts);
        }

        /// <summary>
        /// In all-sections mode the section under the mouse becomes Section while the button that
        /// was pressed on the axis is held; JsGraph rebinds to it on each move.
        /// </summary>
        public override bool OnMouseDown(MouseEventArgs e)
        {
            m_bTracking = true;
            SelectSectionAt(e.X);
            return base.OnMouseDown(e);
        }

        public override bool OnMouseMove(MouseEventArgs e)
        {
            if (m_bTracking)
                SelectSectionAt(e.X);
            return base.OnMouseMove(e);
        }

        public override bool OnMouseUp(MouseEventArgs e)
        {
            m_bTracking = false;
            return base.OnMouseUp(e);
        }

        /// <summary>
        /// Picks the first section that has not ended before the time at x, or the last section
        /// with records when x lies past them all.
        /// </summary>
        private void SelectSectionAt(int x)
        {
            if (!m_IsAllSections || m_Channel == null)
                return;
            float fTime = GetValueByPos(x);
            foreach (Section oSection in m_Channel.Sections)
            {
                if (oSection.Records.Count == 0)
                    continue;
                m_Section = oSection;
                if (fTime <= oSection.Records[oSection.Records.Count - 1].AbstractTime)
                    return;
            }
        }
    }
}
