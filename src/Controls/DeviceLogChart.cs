/*
 * Shows one channel through a JsGraph that the control owns. The Channel and Section setters pass
 * data to the graph, and mouse, key and size events are forwarded to it or turned into zoom calls,
 * each followed by Invalidate so that OnPaint redraws. Assigning a Channel unhooks the progress
 * and mode events from the previous document and hooks them on the new one. A left drag in the
 * client area draws a rubber band: releasing to the right of the start zooms to it, and releasing
 * elsewhere resets the zoom. With Ctrl held, the wheel zooms around the cursor and left-button
 * movement pans.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using garnoTra.BLL;



namespace garnoTra.Controls
{
    public class DeviceLogChart:UserControl
    {

        #region  初始化
        private Channel m_Channel;
        private bool m_IsAllSections = false;
        public bool IsAllSections
        {
            get { return m_IsAllSections; }
            set 
            { 
                m_IsAllSections = value;
                // The value is forwarded to the graph without a repaint, so the caller must
                // invalidate.
                m_Graph.IsAllSections = value;
            }
        }
        Graph.JsGraph m_Graph;
       
        public DeviceLogChart()
        {
            // The graph is created before InitializeComponent because setting Size there raises
            // OnSizeChanged, which calls Recalculate on m_Graph.
            m_Graph = new Graph.JsGraph(this);
            InitializeComponent();
        }


        public Channel Channel
        {
            get { return m_Channel; }
            set
            {
                // A null value is ignored, and the previous channel stays bound.
                if (value != null)
                {
                    // The old handlers are removed before m_Channel is replaced, because
                    // CancelBindDocument reads m_Channel.
                    CancelBindDocument();
                    m_Channel = value;
                    BindDocument(m_Channel);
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
                // Both branches store the value and call BindSection, so null is passed on to the
                // graph as well.
                if (value != null)
                {
                    m_Section = value;
                    BindSection(m_Section);
                }
                else
                {
                    m_Section = null;
                    BindSection(m_Section);
                }
            }
        }

        /// <summary>
        /// Lock and unlock only delegate to the graph, so pairing the calls is up to the caller.
        /// </summary>
        public void LockInvalidate()
        {
            m_Graph.LockInvalidate();
        }
        public void UnlockInvalidate()
        {
            m_Graph.UnlockInvalidate();
        }

        protected void BindSection(Section oSection)
        {
            // This reads the field rather than the parameter. The Section setter passes the same
            // value.
            m_Graph.Section = m_Section;
            this.Invalidate();
        }
        

        private void BindDocument(Channel oChannel)
        {
            // Binding sets the graph to the raw client area. The minimum size is applied only by
            // Recalculate on resize.
            m_Graph.Bounds = this.ClientRectangle;
            m_Graph.Channel = oChannel;


            // These handlers are added on every Channel assignment, after CancelBindDocument
            // removed them from the previous channel's document.
            oChannel.Document.OnProgress += new EventHandler(oDoc_OnProgress);
            oChannel.Document.OnDeviceModeChanged += new TransModeChange(oDoc_OnDeviceModeChanged);
        }

        private void CancelBindDocument()
        {
            if (m_Channel == null)
                return;
            // Removing a new delegate instance works because delegates compare equal by target and
            // method.
            m_Channel.Document.OnProgress -= new EventHandler(oDoc_OnProgress);
            m_Channel.Document.OnDeviceModeChanged -= new TransModeChange(oDoc_OnDeviceModeChanged);
        }

        private void oDoc_OnDeviceModeChanged(object sender, DeviceModeEventArgs e)
        {
            // The document may raise this off the UI thread. BeginInvoke queues the same handler
            // on the UI thread without waiting for it.
            if (this.InvokeRequired)
            {
                TransModeChange d = new TransModeChange(oDoc_OnDeviceModeChanged);
                this.BeginInvoke(d, new object[] { sender, e });
            }
            else
            {
                this.Invalidate();
            }
        }

        private void oDoc_OnProgress(object sender, EventArgs e)
        {
            // This marshals the same way as the mode handler: it is queued with BeginInvoke, then
            // repaints on the UI thread.
            if (this.InvokeRequired)
            {
                EventHandler d = new EventHandler(oDoc_OnProgress);
                this.BeginInvoke(d, new object[] { sender, e });
            }
            else
            {
                this.Invalidate();
            }
        }


        /// <summary>
        /// 重新计算绘图区域
        /// </summary>
        private void Recalculate()
        {
            // The bounds never go below the graph's minimum size. A 200x150 client area with a
            // 300x100 minimum gives 300x150.
            Size szMin = m_Graph.CalculateMinSize();

            Size szNew = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height);
            if (this.ClientRectangle.Width < szMin.Width)
            {
                szNew.Width = szMin.Width;
            }
            if (this.ClientRectangle.Height < szMin.Height)
            {
                szNew.Height = szMin.Height;
            }
            m_Graph.Bounds = new Rectangle(this.ClientRectangle.Location, szNew);

        }

        #endregion

        #region  划图
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The whole client area is cleared to white before anything is drawn.
            e.Graphics.FillRectangle(Brushes.White, this.ClientRectangle);
            
            // In the designer only a centred label is drawn, and the graph is skipped.
            if (this.DesignMode)
            {
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                e.Graphics.DrawString("Design Mode ", System.Drawing.SystemFonts.MessageBoxFont, Brushes.Black, this.ClientRectangle, format);
                format.Dispose();
                return;
            }

            m_Graph.Draw(e.Graphics);

            // The band is red while the pointer is at or right of the start, which zooms on
            // release. It is blue left of the start, which resets the zoom.
            if (m_bDragging)
            {
                Pen oPen = Pens.Red;
                if (m_ptOver.X < m_ptDown.X)
                    oPen = Pens.Blue;

                e.Graphics.DrawRectangle(oPen, GetRectangle(m_ptDown, m_ptOver));
            }
        }

        public void ResetRulerVisible()
        {
            m_Graph.ResetRulerVisible();
            this.Invalidate();
        }


        public void Reset()
        {
            m_Graph.Reset();
            this.Invalidate();
        }

        #endregion

        #region  事件响应
        protected override bool IsInputKey(Keys keyData)
        {
            // These keys are claimed as input so that they reach OnKeyDown instead of moving
            // focus. Up and Down are claimed but not forwarded.
            if (keyData == Keys.Down || keyData == Keys.Up || keyData == Keys.Right || keyData == Keys.Left || keyData == Keys.Delete)
                return true;
            else
                return base.IsInputKey(keyData);
        }


        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The bounds are recalculated before the repaint so the graph draws at its new size.
            Recalculate();
            this.Invalidate();

        }

        #region  缩放
        private void ZoomByRect(Rectangle rc)
        {
            m_Graph.ZoomByRect(rc);
            this.Invalidate();       
        }


        /// <summary>
        /// This does not invalidate. OnMouseUp repaints after calling it.
        /// </summary>
        private void ZoomReset()
        {
            m_Graph.ZoomReset();
        }


        private void ZoomIn(Point pt)
        {
            m_Graph.ZoomIn(pt);
            this.Invalidate();
        }

        private void ZoomOut(Point pt)
        {
            m_Graph.ZoomOut(pt);
            this.Invalidate();
        }
        #endregion


        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The Ctrl state is tracked here and used by the wheel and mouse-move handlers.
            if (e.KeyCode == Keys.ControlKey)
            {
                m_bCtrlDown = true;
            }

            // Only Left, Right and Delete are passed to the graph.
            if (e.KeyCode == Keys.Left)
            {
                m_Graph.OnKeyDown(e);
            }
            else if (e.KeyCode == Keys.Right)
            {
                m_Graph.OnKeyDown(e);
            }
            else if (e.KeyCode == Keys.Delete)
            {
                m_Graph.OnKeyDown(e);
            }
            
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ControlKey)
            {
                m_bCtrlDown = false;
            }

            base.OnKeyUp(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The wheel zooms only while Ctrl is down. A positive Delta zooms in around the
            // cursor, anything else zooms out.
            if (m_bCtrlDown)
            {
                if (e.Delta > 0)
                {
                    ZoomIn(e.Location);
                }
                else
                {
                    ZoomOut(e.Location);
                }
            }
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Ctrl state as seen through OnKeyDown and OnKeyUp.
        /// </summary>
        bool m_bCtrlDown = false;
        /// <summary>
        /// Set only by a left press inside the graph's client zone.
        /// </summary>
        bool m_bLbuttonDown = false;
        /// <summary>
        /// Becomes true after a move of at least 3 pixels without Ctrl, and is cleared on left
        /// release.
        /// </summary>
        bool m_bDragging = false;

        /// <summary>
        /// The press point for a drag. While panning it moves to the last pointer position.
        /// </summary>
        Point m_ptDown;
        /// <summary>
        /// The current corner of the rubber band opposite m_ptDown.
        /// </summary>
        Point m_ptOver;


        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button== MouseButtons.Left)
            {
                // Only a press in the client zone starts a drag or pan, but the graph receives
                // every left press.
                if (m_Graph.HitTest(e.Location)== Graph.JsGraph.HitTestCode.Client)
                {
                    m_bLbuttonDown = true;
                    m_ptDown = e.Location;
                }

                m_Graph.OnMouseDown(e);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_bLbuttonDown = false;
                if (m_bDragging)
                {
                    m_bDragging = false;
                    // A release strictly right of the start zooms. Release at or left of it resets
                    // the zoom.
                    if (e.Location.X > m_ptDown.X)
                    {
                        ZoomByRect(GetRectangle(m_ptDown, e.Location));
                    }
                    else
                    {
                        ZoomReset();
                    }

                    this.Invalidate();
                }
            }

            // The graph receives every mouse-up, whatever the button.
            m_Graph.OnMouseUp(e);
            base.OnMouseUp(e);
        }


        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            m_Graph.OnMouseDoubleClick(e);
            
            
            
            base.OnMouseDoubleClick(e);
        }

        private Rectangle GetRectangle(Point pt1, Point pt2)
        {

            // Empty extents are raised to 1. Points (50,40) and (10,40) give X 10, Y 40, width 40,
            // height 1.
            int nWidth = Math.Abs(pt2.X - pt1.X);
            int nHeight = Math.Abs(pt2.Y - pt1.Y);
            if (nWidth == 0) nWidth = 1;
            if (nHeight == 0) nHeight = 1;
            int nX = pt2.X > pt1.X ? pt1.X : pt2.X;
            int nY = pt2.Y > pt1.Y ? pt1.Y : pt2.Y;
            return new Rectangle(nX, nY, nWidth, nHeight); 
        }


        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_bLbuttonDown)
            {
                // A drag starts only without Ctrl, once the pointer moves 3 pixels or more on
                // either axis from the press point.
                if (!m_bDragging && !m_bCtrlDown)
                {
                    if ((Math.Abs(e.X - m_ptDown.X)) >= 3 || Math.Abs((e.Y - m_ptDown.Y)) >= 3)
                    {
                        m_bDragging = true;
                    }
                }
                if (m_bDragging)
                {
                    m_ptOver = e.Location;
                    this.Invalidate();
                }
                else
                {
                    // The pan uses the offset since the last move, and m_ptDown is then reset. A
                    // move from x 100 to 104 pans by 4, and the next offset is measured from 104.
                    if (m_bCtrlDown)
                    {

                        m_Graph.ZoomMove(e.X - m_ptDown.X, e.Y - m_ptDown.Y);
                        this.Invalidate();

                        m_ptDown = e.Location;
                    }
                }
            }
            m_Graph.OnMouseMove(e);
            base.OnMouseMove(e);
        }
        protected override void OnMouseHover(EventArgs e)
        {
            // Hovering takes focus so that wheel and key events reach this control.
            this.Focus();
            
            base.OnMouseHover(e);
        }
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
                // The document handlers are removed on dispose so the document no longer calls
                // into this control.
                CancelBindDocument();
            }

            base.Dispose( disposing );
        }


        private void InitializeComponent()
        {
            //
            // this
            //
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.DoubleBuffered = true;
            this.Name = "DeviceLogChart";
            this.Size = new System.Drawing.Size(350, 315);
            this.ResumeLayout(false);

        }
            
        #endregion

    }
}
