using System.Drawing;
using System.Windows.Forms;

namespace garnoTra.Graph
{
    /// <summary>
    /// A rectangle drawn on a host control. The control may be null when the item draws on a
    /// printer or bitmap; repaint requests are then dropped.
    /// </summary>
    internal class BaseGraphItem
    {
        protected Control m_Ctrl;
        protected Rectangle m_Rect;
        private bool m_bLockInvalidate = false;

        public BaseGraphItem(Control oCtrl)
        {
            m_Ctrl = oCtrl;
            if (oCtrl != null)
                m_Rect = oCtrl.ClientRectangle;
        }

        public Rectangle Bounds
        {
            get { return m_Rect; }
            set
            {
                OnBeforeBoundsChange();
                m_Rect = value;
                OnBoundsChanged();
            }
        }

        public int Width
        {
            get { return m_Rect.Width; }
        }

        public int Height
        {
            get { return m_Rect.Height; }
        }

        public void Move(int x, int y, int nWidth, int nHeight)
        {
            Bounds = new Rectangle(x, y, nWidth, nHeight);
        }

        public void Move(Rectangle rc)
        {
            Bounds = rc;
        }

        public bool PtOverMe(Point oPt)
        {
            return m_Rect.Contains(oPt);
        }

        protected virtual void OnBeforeBoundsChange()
        {
        }

        protected virtual void OnBoundsChanged()
        {
        }

        public void LockInvalidate()
        {
            m_bLockInvalidate = true;
        }

        /// <summary>
        /// Repaints once, since repaints asked for while locked were dropped.
        /// </summary>
        public void UnlockInvalidate()
        {
            m_bLockInvalidate = false;
            Invalidate();
        }

        /// <summary>
        /// Device threads call this as records arrive, so the repaint is queued on the control's
        /// own thread.
        /// </summary>
        public void Invalidate()
        {
            if (m_Ctrl == null || m_bLockInvalidate || m_Ctrl.IsDisposed)
                return;
            if (m_Ctrl.InvokeRequired)
                m_Ctrl.BeginInvoke(new MethodInvoker(m_Ctrl.Invalidate));
            else
                m_Ctrl.Invalidate();
        }

        public virtual void Draw(Graphics g)
        {
        }

        public virtual bool OnMouseDown(MouseEventArgs e)
        {
            return false;
        }

        public virtual bool OnMouseMove(MouseEventArgs e)
        {
            return false;
        }

        public virtual bool OnMouseUp(MouseEventArgs e)
        {
            return false;
        }

        public virtual bool OnMouseClick(MouseEventArgs e)
        {
            return false;
        }

        public virtual bool OnMouseDoubleClick(MouseEventArgs e)
        {
            return false;
        }

        public virtual bool OnKeyDown(KeyEventArgs e)
        {
            return false;
        }
    }
}
