/*
 * Base for printable blocks. Each block draws at the running vertical offset inside the page
 * bounds, advances that offset by the height it used, and reports through hasMorePages whether it
 * needs another page. This base draws nothing and reports itself complete.
 */
using System;
using System.Drawing;

namespace garnoTra.BLL
{
	internal class PrintBlock : IDisposable
	{
		/// <summary>
		/// Per-block page counter. Subclasses treat 1 as the first page of their output and set it
		/// back to 1 before printing again.
		/// </summary>
		public int m_nCurPage = 1;

		public PrintBlock()
		{
		}

		public virtual void Print(Graphics g, RectangleF pageBounds, ref float fOffsetY, out bool hasMorePages)
		{
			hasMorePages = false;
		}

        public virtual float CalTotalHeight(Graphics g, RectangleF pageBounds)
		{
			return 0; 
		}

		public virtual bool IsComplete()
		{
			return true;
		}
		
		#region IDisposable Members

		public virtual void Dispose()
		{
			
		}

		#endregion
		
		#region Text Draw Helper Functions
		/// <summary>
		/// All three text helpers center the string vertically in rect and differ only in
		/// horizontal alignment. The StringFormat is created for each call and disposed after
		/// drawing.
		/// </summary>
		protected void CenterText(Graphics g, string t, Font f, Brush b, RectangleF rect)
		{
			StringFormat oFormat = new StringFormat();
			oFormat.Alignment = StringAlignment.Center;
			oFormat.LineAlignment = StringAlignment.Center;
			g.DrawString(t, f, b, rect, oFormat);			
			oFormat.Dispose();
		}

		protected void RightText(Graphics g, string t, Font f, Brush b, RectangleF rect)
		{
			StringFormat oFormat = new StringFormat();
			oFormat.Alignment = StringAlignment.Far;
			oFormat.LineAlignment = StringAlignment.Center;
			g.DrawString(t, f, b, rect, oFormat);			
			oFormat.Dispose();
		}

		protected void LeftText(Graphics g, string t, Font f, Brush b, RectangleF rect)
		{
			StringFormat oFormat = new StringFormat();
			oFormat.Alignment = StringAlignment.Near;
			oFormat.LineAlignment = StringAlignment.Center;
			
			g.DrawString(t, f, b, rect, oFormat);		
			oFormat.Dispose();
		}
		#endregion
	}
}
