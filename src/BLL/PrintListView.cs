/*
 * Prints the rows of a ListView as a table. It draws a column header, then one row per item until
 * the next row would cross the page bottom. It keeps m_nCurRow so the next call continues from the
 * first row that did not fit. ListView column widths are in screen pixels and are converted to
 * page units with the screen DPI captured in the constructor.
 */
using System.Windows.Forms;
using System.Drawing;

namespace garnoTra.BLL
{
	internal class PrintListView : PrintBlock
	{
		private ListView m_View;
		private Pen m_penDefault;
		private Pen m_penHeader;
		private Font m_fntDefault;
		private Font m_fntHeader;
		private Brush m_brushHeader;
		private Brush m_brushDefault;
		private int m_nCurRow;
		private float dpiX;
		private float dpiY;
		/// <summary>
		/// The DPI is read once from the control's own Graphics, so widths follow that screen's
		/// resolution and not the printer's.
		/// </summary>
		public PrintListView(ListView oCtrl)
		{
			m_View = oCtrl;
			Graphics oG = oCtrl.CreateGraphics();
			dpiX = oG.DpiX;
			dpiY = oG.DpiY;
			oG.Dispose();
			InitialGDI();
		}

		/// <summary>
		/// Releases the GDI objects created by InitialGDI. The ListView is not owned by this class
		/// and is left alone.
		/// </summary>
		public override void Dispose()
		{
			m_penHeader.Dispose();
			m_penDefault.Dispose();
			m_fntDefault.Dispose();
			m_fntHeader.Dispose();
			m_brushHeader.Dispose();
			m_brushDefault.Dispose();
		}

		void InitialGDI()
		{
			m_fntHeader = new Font("Arial" , 10, FontStyle.Bold, GraphicsUnit.Point);
			
			m_penHeader = new Pen(Color.Black , 3);
			m_penDefault = new Pen(Color.Black , 1);

			m_brushDefault = new SolidBrush(Color.Black);
			m_brushHeader = new SolidBrush(Color.Black);
			m_fntDefault = new Font("Arial" , 9, FontStyle.Regular, GraphicsUnit.Point);
		}

		/// <summary>
		/// Initial and Reset both rewind to the first row. One of them must be called before
		/// reprinting, or IsComplete stays true and Print draws only the header.
		/// </summary>
		public void Initial()
		{
			m_nCurRow = 0;
			m_nCurPage = 1;
		}

		/// <summary>
		/// True once every item has been drawn. A list with no items is complete at once.
		/// </summary>
		public override bool IsComplete()
		{
			return m_nCurRow == m_View.Items.Count;
		}
		public override void Print(Graphics g, RectangleF pageBounds, ref float fOffsetY, out bool hasMorePages)
		{
			hasMorePages = false;
            // This class only ever sets m_nCurPage back to 1. While it stays 1, every call redraws
            // the header and then continues at m_nCurRow. The header itself is drawn without
            // checking the page bottom.
            if (m_nCurPage == 1)
            {
                RectangleF rect = new RectangleF(pageBounds.X, pageBounds.Y + fOffsetY,
                                         pageBounds.Width, GetHeadHeight(g));

                // draw header
                DrawColumnHeader(g, m_fntHeader, m_brushHeader, rect);
                fOffsetY += GetHeadHeight(g);
                for (int i = m_nCurRow; i < m_View.Items.Count; i++)
                {
                    // draw
                    rect = new RectangleF(pageBounds.X, pageBounds.Y + fOffsetY,
                                          pageBounds.Width, GetItemHeight(g));
                    // A row that would cross the bottom margin is left for the next page and
                    // hasMorePages is set; m_nCurRow keeps pointing at it.
                    if (rect.Bottom > pageBounds.Bottom)
                    {
                        hasMorePages = true;
                        break;
                    }
                    else
                    {
                        fOffsetY += GetItemHeight(g);
                        DrawItem(g, m_fntDefault, m_brushDefault, rect, i);
                        m_nCurRow = i + 1;
                    }
                }
            }
        }
		
		/// <summary>
		/// Row height: the default font's line height plus 5 units.
		/// </summary>
		public float GetItemHeight(Graphics g)
		{
			return m_fntDefault.GetHeight(g) + 5.0f;
		}
		
		#region Column Header
		public void DrawColumnHeader(Graphics g, Font f, Brush b, RectangleF rect)
		{
			// Draw Header, Here StringFormat use is very important
			// if don' use this, rect is change to the real contex length
			StringFormat oFormat = new StringFormat();
			oFormat.Alignment = StringAlignment.Center;
			oFormat.LineAlignment = StringAlignment.Center;

			PointF pt = new PointF(rect.Location.X, rect.Location.Y);
			
			//Draw Header Line
			g.DrawLine(m_penHeader, rect.Left, rect.Top, rect.Right, rect.Top);
			
			SizeF size;
			RectangleF area;
			for(int i = 0 ; i < m_View.Columns.Count ; i++ )
			{
                // Pixels are converted to hundredths of an inch. For example, a 120-pixel column
                // at 96 DPI gives 120 * 100 / 96 = 125 units, which is 1.25 inches.
                size = new SizeF(m_View.Columns[i].Width * 100 / dpiX, rect.Height);
				area = new RectangleF(pt, size);
				g.DrawString(m_View.Columns[i].Text, m_fntHeader, b, area, oFormat);
                pt.X += m_View.Columns[i].Width * 100 / dpiX;
			}
			oFormat.Dispose();

			//Draw buttom Line
			g.DrawLine(m_penDefault, rect.Left, rect.Bottom - 5, rect.Right, rect.Bottom - 5);
		}

		public float GetHeadHeight(Graphics g)
		{
			return m_fntHeader.GetHeight(g) + 15;
		}
		#endregion

		/// <summary>
		/// Draws one cell per column, centered, using the same pixel-to-page conversion as the
		/// header. Each item needs at least as many sub-items as there are columns, or SubItems[i]
		/// throws.
		/// </summary>
		private void DrawItem(Graphics g, Font f, Brush b, RectangleF rect, int nCurItem)
		{
			PointF pt = new PointF(rect.Location.X, rect.Location.Y);
			RectangleF area;
			SizeF size;
			for(int i = 0 ; i < m_View.Columns.Count ; i++)
			{
                size = new SizeF(m_View.Columns[i].Width * 100 / dpiX, rect.Height);
                area = new RectangleF(pt, size);
                CenterText(g, m_View.Items[nCurItem].SubItems[i].Text, f, b, area);
                pt.X += m_View.Columns[i].Width * 100 / dpiX;
			}
		}

		public void Reset()
		{
			m_nCurPage = 1;
			m_nCurRow = 0;
		}
	}
}
