/*
 * Prints one Section. It draws a heading with the section name and record count (prefixed by the
 * channel number when the document has several channels), an optional graph image, and an optional
 * record grid. The grid is printed through PrintListView over a hidden RecordListView attached to
 * the parent control. The heading and graph appear only on the section's first page; later calls
 * continue the grid, and Reset rewinds both this block and the grid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace garnoTra.BLL
{
	internal class PrintSection : PrintBlock
	{
        Section m_Section;
        garnoTra.Controls.RecordListView m_recordListView = new Controls.RecordListView();
		PrintListView m_printListView;
		Font m_fntHeader;
		Graph.JsGraph m_Graph = new garnoTra.Graph.JsGraph(null);
		float dpiX;
		float dpiY;
		/// <summary>
		/// The record list view is added to the parent's Controls and hidden. This lets it act as
		/// the data source for PrintListView, which reads its DPI from that control.
		/// </summary>
		public PrintSection(Section oSection, Control oParent)
		{
			m_Section = oSection;
            oParent.Controls.Add(m_recordListView);
            m_recordListView.Visible = false;
            m_recordListView.Channel = oSection.Channel;
            m_recordListView.Section = oSection;

            // Hidden columns are collected first and removed afterward, since removing inside the
            // loop would shift the indexes that match Fields[i]. Column 0 is Time, so field i is
            // column i + 1; each row loses that column's sub-item with it, so the values stay
            // under their headers.
            List<ColumnHeader> delCh = new List<ColumnHeader>();

            for (int i = 0; i < oSection.Channel.Document.Fields.Count; i++)
            {
                if (!oSection.Channel.Document.Fields[i].Style.IsShow)
                {
                    delCh.Add(m_recordListView.Columns[i + 1]);
                }
            }

            foreach (ColumnHeader ch in delCh)
            {
                foreach (ListViewItem oItem in m_recordListView.Items)
                {
                    oItem.SubItems.RemoveAt(ch.Index);
                }
                m_recordListView.Columns.Remove(ch);
            }

            // Every remaining column is widened by 6 pixels before PrintListView converts the
            // widths to page units.
            foreach (ColumnHeader ch in m_recordListView.Columns)
            {
                ch.Width = ch.Width + 6;
            }
			m_Graph.Channel = oSection.Channel;
			m_Graph.Section = oSection;
			m_printListView = new PrintListView(
				m_recordListView
				);
			Graphics oG = oParent.CreateGraphics();
			
			dpiX = oG.DpiX;
			dpiY = oG.DpiY;
			oG.Dispose();
			
			m_fntHeader = new Font("Arial" , 12, FontStyle.Bold, GraphicsUnit.Point);
		}

		public void Print(Graphics g, RectangleF pageBounds, bool bPrintGraph, bool bPrintGrid, ref float fOffsetY, out bool hasMorePages)
		{
			string sSection = string.Format(garnoTra.Properties.Resources.PrintFieldSection, m_Section.Name, m_Section.Records.Count);
			if(m_Section.Channel.Document.Channels.Count > 1)
			{
				sSection = string.Format(garnoTra.Properties.Resources.PrintFieldChannel, m_Section.ChannelNo) + sSection;
			}
            if (m_nCurPage == 1)
            {
                SizeF sz = g.MeasureString(sSection, m_fntHeader);
                float height = sz.Height;
                // At the section's start, the heading plus the graph must fit. The graph is 60000
                // / dpiY units high, for example 625 units (6.25 inches) at 96 DPI.
                if (bPrintGraph)
                {
                    height = sz.Height + 60000 / dpiY;
                }
                if ((pageBounds.Top + fOffsetY) + height > pageBounds.Bottom)
                {
                    // When even an empty page (offset 0) cannot hold the heading, a message is
                    // drawn and printing stops. Without this, blank pages would be requested
                    // forever.
                    if (fOffsetY == 0)
                    {
                        g.DrawString("Page is too small", m_fntHeader, Brushes.Black, pageBounds.X, pageBounds.Y);
                        hasMorePages = false;
                        return;
                    }
                    // Returning before m_nCurPage++ keeps this at page 1, so the next call retries
                    // the heading on a fresh page.
                    hasMorePages = true;
                    return;
                }
                g.DrawString(sSection, m_fntHeader, Brushes.Black, pageBounds.X, pageBounds.Top + fOffsetY);

                fOffsetY += sz.Height;
                if (bPrintGraph)
                {
                    m_Graph.Move(0, 0, (int)pageBounds.Width, (int)(60000 / dpiY));
                    // The bitmap is sized in device pixels while its Graphics is scaled to
                    // hundredths of an inch, so the graph draws with the same units as the page.
                    Bitmap bmp = new Bitmap((int)(pageBounds.Width * dpiX / 100), 600);
                    Graphics oGraph = Graphics.FromImage(bmp);
                    oGraph.ScaleTransform(dpiX / 100, dpiY / 100);
                    m_Graph.Draw(oGraph);
                    g.DrawImage(bmp, pageBounds.X, pageBounds.Y + fOffsetY);
                    oGraph.Dispose();
                    bmp.Dispose();
                    fOffsetY += m_Graph.Height;
                }
            }
			// Without the grid, the section always ends on this page.
			if(!bPrintGrid)
			{	
				hasMorePages = false;
			}
			else
			{
				m_printListView.Print(g, pageBounds, ref fOffsetY, out hasMorePages);
			}
			
			// Every call that gets past the fit check moves this block past its first page, so the
			// heading and graph are not repeated.
			m_nCurPage++;
		}

		/// <summary>
		/// Disposes the font and both list views. The hidden list view is disposed but stays in the
		/// parent's Controls collection.
		/// </summary>
		public override void Dispose()
		{
            base.Dispose();
			m_fntHeader.Dispose();
			m_printListView.Dispose();
			m_recordListView.Dispose();
            
		}

		/// <summary>
		/// Rewinds both this block and the grid's row position, so a new print job starts with the
		/// heading again.
		/// </summary>
		public void Reset()
		{
			m_nCurPage = 1;
			m_printListView.Reset();
		}
	}
}
