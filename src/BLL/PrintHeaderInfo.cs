/*
 * Prints a report header: a centered bold title with a thick rule under it, then the fields laid
 * out two per row in half-width cells, closed by a thin rule. It advances fOffsetY past everything
 * it draws and never asks for another page. Because of that, the header must fit on the page it
 * starts on.
 */
using System.Drawing;

namespace garnoTra.BLL
{
	internal class PrintHeaderInfo : PrintBlock
	{
		/// <summary>
		/// Defaults to the PrintFieldTitle resource string and can be replaced before printing.
		/// </summary>
		public string Title = garnoTra.Properties.Resources.PrintFieldTitle;
        PrintFieldCollection _Fields = new PrintFieldCollection();
        Font m_fntTitle = new Font("Arial" , 16, FontStyle.Bold, GraphicsUnit.Point);
        Font m_fntField = new Font("Arial" , 10, FontStyle.Regular, GraphicsUnit.Point);
        Pen m_penWide = new Pen(Color.Black, 3);
        Pen m_penNarrow = new Pen(Color.Black, 1);
        Brush m_brushNormal = new SolidBrush(Color.Black);
        int m_nCurItem = 0;
        #region SysMethod

        public PrintHeaderInfo()
		{
		}

        /// <summary>
        /// Releases only the fonts, pens and brush. The Fields collection is left to its owner.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            m_fntTitle.Dispose();
            m_fntField.Dispose();
            m_penNarrow.Dispose();
            m_penWide.Dispose();
            m_brushNormal.Dispose();
        }
        #endregion

        #region Public Member
        public override void Print(Graphics g, RectangleF pageBounds, ref float fOffsetY, out bool hasMorePages)
        {
            hasMorePages = false;
            DrawTitle(g, pageBounds, ref fOffsetY);
            DrawFields(g, pageBounds, ref fOffsetY);
        }

        public PrintFieldCollection Fields
        {
            get
            {
                return _Fields;
            }
            set
            {
                _Fields = value;
            }
        }
        #endregion
        #region Private Member
        void DrawTitle(Graphics g, RectangleF pageBounds, ref float fOffsetY)
        {
            // The title band starts 5 units below the current offset and is the title font height
            // plus 20 tall. The thick rule is drawn along its bottom edge.
            RectangleF rect = new RectangleF(pageBounds.X, pageBounds.Y + fOffsetY + 5,
                                                         pageBounds.Width,
                                                         m_fntTitle.GetHeight(g) + 20);


            // Draw Title
            CenterText(g, Title, m_fntTitle, m_brushNormal, rect);

            // Draw split line
            g.DrawLine(m_penWide, pageBounds.X, rect.Bottom, rect.Right, rect.Bottom);
            // Adding the band height plus 10 puts the first field row 5 units below the rule,
            // because the band itself began 5 units down.
            fOffsetY += rect.Height;
            fOffsetY += 10;
            // Even indexes go in the left half and odd indexes in the right half. The offset grows
            // after each odd item, and also after a final even item. For example, with 3 fields
            // the rows are {0,1} and {2}, giving two row heights in total.
            for (int i = 0; i < Fields.Count; i++)
            {
                float fLeft = rect.X;
                if (i % 2 != 0)
                {
                    fLeft = rect.X + rect.Width / 2;
                }
                RectangleF rectItem = new RectangleF(fLeft, pageBounds.Y + fOffsetY,
                                                           rect.Width / 2, GetItemHeight(g));
                // Draw rect
                DrawItem(Fields[i], g, rectItem);
                // Update fOffsetY
                if (i % 2 != 0)
                {
                    fOffsetY += rectItem.Height;
                }
                // if Fileds.Count is 7 last Item is not Draw
                if (i == Fields.Count - 1 && i % 2 == 0)
                {
                    fOffsetY += rectItem.Height;
                }
                m_nCurItem++;
            }
            // update fOffsetY
            if (Fields.Count > 0)
            {
                fOffsetY += 5;
                g.DrawLine(m_penNarrow, pageBounds.X, pageBounds.Y + fOffsetY,
                                           pageBounds.Right, pageBounds.Y + fOffsetY);
            }
        }

        void DrawFields(Graphics g, RectangleF pageBounds, ref float fOffsetY)
        {
        }
        /// <summary>
        /// Draws "Name:Value" left-aligned and vertically centered in its cell. Text longer than
        /// the half-page cell wraps within it.
        /// </summary>
        public void DrawItem(PrintField oField, Graphics g, RectangleF oItemRect)
        {
            LeftText(g, string.Format("{0}:{1}", oField.Name, oField.Value), 
                m_fntField, m_brushNormal, oItemRect);
        }

        float GetTitleHeight(Graphics g)
        {
            return 30;
        }

        /// <summary>
        /// Height of one field row: the field font's line height on this Graphics plus 5 units of
        /// spacing.
        /// </summary>
        float GetItemHeight(Graphics g)
        {
            return m_fntField.GetHeight(g) + 5;
        }
        #endregion

        public float GetTotalHeight(Graphics g)
        {
            return 100; // Just a fake sample
        }
    }
}
