using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using garnoTra.BLL;

namespace garnoTra.Graph
{
    /// <summary>
    /// Value scale shared by every field with the same RulerName. Bounds is the zoomed virtual
    /// column, so zooming stretches the scale and Draw only shows the part inside the work area.
    /// </summary>
    internal class Ruler : BaseGraphItem
    {
        /// <summary>
        /// Width of the outer band that holds the rotated ruler name.
        /// </summary>
        private const int TitleWidth = 12;

        public DocField m_Field;
        private string m_sName;
        private List<DocField> m_BindingFields = new List<DocField>();
        private bool m_bVisible;
        private RulerAlign m_Align = RulerAlign.Left;
        private bool m_bEmpty = true;
        private float m_fMin = 0;
        private float m_fMax = 0;
        private static Font FontText = new Font(SystemFonts.DefaultFont.FontFamily, 7, FontStyle.Regular);

        public Ruler(string sName, DocField oField, Control oCtrl) : base(oCtrl)
        {
            m_sName = sName;
            m_Field = oField;
            m_bVisible = oField.Style.IsShow;
        }

        public List<DocField> BindingFields
        {
            get { return m_BindingFields; }
        }

        public bool Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        }

        public RulerAlign Align
        {
            get { return m_Align; }
            set { m_Align = value; }
        }

        /// <summary>
        /// The ruler stays visible while any field that shares it is shown.
        /// </summary>
        public void UpdateVisible()
        {
            m_bVisible = false;
            foreach (DocField oField in m_BindingFields)
            {
                if (oField.Style.IsShow)
                    m_bVisible = true;
            }
        }

        public void Reset()
        {
            m_bEmpty = true;
            m_fMin = 0;
            m_fMax = 0;
        }

        public void AppendValue(float fValue)
        {
            if (m_bEmpty || fValue < m_fMin)
                m_fMin = fValue;
            if (m_bEmpty || fValue > m_fMax)
                m_fMax = fValue;
            m_bEmpty = false;
        }

        /// <summary>
        /// Maps a value into Bounds: the scale's low end on the bottom row, its high end on the
        /// top row.
        /// </summary>
        public int GxtToWnd(float fValue)
        {
            double dLow, dHigh;
            GetScale(out dLow, out dHigh);
            return m_Rect.Bottom - 1 - (int)Math.Round((fValue - dLow) * (m_Rect.Height - 1) / (dHigh - dLow));
        }

        /// <summary>
        /// Widens the value range to whole steps of about a quarter of it, so curves do not run
        /// along the edges. Example: 3.62 to 4.18 gives a scale of 3.6 to 4.2. An empty or flat
        /// range still gets a scale one step high.
        /// </summary>
        private void GetScale(out double dLow, out double dHigh)
        {
            double dSpan = m_fMax - m_fMin;
            if (dSpan <= 0)
                dSpan = Math.Max(Math.Abs(m_fMax), 1);
            double dStep = NiceStep(dSpan / 4);
            dLow = Math.Floor(m_fMin / dStep) * dStep;
            dHigh = Math.Ceiling(m_fMax / dStep) * dStep;
            if (dHigh <= dLow)
                dHigh = dLow + dStep;
        }

        /// <summary>
        /// The smallest 1, 2 or 5 times a power of ten that is not below dValue.
        /// </summary>
        private static double NiceStep(double dValue)
        {
            double dPow = Math.Pow(10, Math.Floor(Math.Log10(dValue)));
            double dFraction = dValue / dPow;
            if (dFraction <= 1)
                return dPow;
            if (dFraction <= 2)
                return 2 * dPow;
            if (dFraction <= 5)
                return 5 * dPow;
            return 10 * dPow;
        }

        /// <summary>
        /// Tick values about 30 units apart over the whole virtual height.
        /// </summary>
        private List<double> GetTicks(out int nDecimals)
        {
            double dLow, dHigh;
            GetScale(out dLow, out dHigh);
            double dStep = NiceStep((dHigh - dLow) / Math.Max(2, m_Rect.Height / 30));
            nDecimals = Math.Max(0, (int)Math.Ceiling(-Math.Log10(dStep) - 1e-9));
            List<double> lstTicks = new List<double>();
            long nFirst = (long)Math.Ceiling(dLow / dStep - 1e-6);
            for (long n = nFirst; n * dStep <= dHigh + dStep * 1e-6; n++)
                lstTicks.Add(n * dStep);
            return lstTicks;
        }

        /// <summary>
        /// Draws the axis on the side facing the curves, the tick labels beside it and the name
        /// with units rotated along the outer edge; rc is the part of the column inside the work
        /// area.
        /// </summary>
        public void Draw(Graphics g, Rectangle rc, bool bSelected)
        {
            Color oColor = m_Field.Style.Color;
            if (bSelected)
            {
                SolidBrush oBack = new SolidBrush(Color.FromArgb(40, oColor));
                g.FillRectangle(oBack, rc);
                oBack.Dispose();
            }
            Pen oPen = new Pen(oColor);
            SolidBrush oBrush = new SolidBrush(oColor);
            StringFormat oSf = new StringFormat();
            oSf.LineAlignment = StringAlignment.Center;

            int xAxis, xTick, nTitleLeft;
            RectangleF rcLabel;
            if (m_Align == RulerAlign.Left)
            {
                xAxis = rc.Right - 1;
                xTick = xAxis - 4;
                nTitleLeft = rc.Left;
                rcLabel = new RectangleF(rc.Left + TitleWidth, 0, rc.Width - TitleWidth - 6, 12);
                oSf.Alignment = StringAlignment.Far;
            }
            else
            {
                xAxis = rc.Left;
                xTick = xAxis + 4;
                nTitleLeft = rc.Right - TitleWidth;
                rcLabel = new RectangleF(rc.Left + 6, 0, rc.Width - TitleWidth - 6, 12);
                oSf.Alignment = StringAlignment.Near;
            }
            g.DrawLine(oPen, xAxis, rc.Top, xAxis, rc.Bottom);

            int nDecimals;
            foreach (double dTick in GetTicks(out nDecimals))
            {
                int y = GxtToWnd((float)dTick);
                if (y < rc.Top || y > rc.Bottom)
                    continue;
                g.DrawLine(oPen, xTick, y, xAxis, y);
                rcLabel.Y = y - rcLabel.Height / 2;
                g.DrawString(dTick.ToString("F" + nDecimals), FontText, oBrush, rcLabel, oSf);
            }

            string sTitle = m_sName;
            if (m_Field.Units != string.Empty)
                sTitle += " (" + m_Field.Units + ")";
            oSf.Alignment = StringAlignment.Center;
            GraphicsState oState = g.Save();
            g.TranslateTransform(nTitleLeft + TitleWidth / 2, rc.Top + rc.Height / 2);
            g.RotateTransform(-90);
            g.DrawString(sTitle, FontText, oBrush, new RectangleF(-rc.Height / 2, -TitleWidth / 2, rc.Height, TitleWidth), oSf);
            g.Restore(oState);

            oSf.Dispose();
            oBrush.Dispose();
            oPen.Dispose();
        }

        public void DrawGrid(Rectangle rc, Graphics g, Pen pen)
        {
            int nDecimals;
            foreach (double dTick in GetTicks(out nDecimals))
            {
                int y = GxtToWnd((float)dTick);
                if (y >= rc.Top && y <= rc.Bottom)
                    g.DrawLine(pen, rc.Left, y, rc.Right, y);
            }
        }
    }
}
