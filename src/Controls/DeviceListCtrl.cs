/*
 * Shows a scrollable, vertical list of device panels and tracks which panel and channel the user
 * has picked. Bind and AddDevice wrap each setting in a DeviceListItem, subscribe this control to
 * the device's events and start the device's monitor. Remove detaches those handlers and renumbers
 * the remaining items. RecalculateRects places every item from the channel height the item
 * measures, and painting hands each item to its own Draw. Device events can arrive on other
 * threads, so each handler sends itself to the UI thread before it invalidates. A mouse-down
 * changes the selected item and channel and raises OnSelectionChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using garnoTra.BLL;

namespace garnoTra.Controls
{
	/// <summary>
	/// Summary description for DeviceListCtrl.
	/// </summary>
	public class DeviceListCtrl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Raised on a double-click inside the selected item, with the channel at that item's
		/// ChannelIndex.
		/// </summary>
		public event ChannelDoubleClick onChannelDoubleClick;
		/// <summary>
		/// Raised with the newly selected item, or with null when the selected item is removed.
		/// </summary>
		public event DeviceChange OnSelectionChanged;
		/// <summary>
		/// Header height is shared with DeviceListItem, which builds its header rectangle from it.
		/// ItemRowHeight is the smallest height MeasureItem allows for one channel row.
		/// </summary>
		public const int ItemHeadHeight = 27;
		public const int ItemRowHeight = 100;
		/// <summary>
		/// ItemBorder plus 4 is the margin RecalculateRects leaves around and between items, so
		/// with 1 the margin is 5 px.
		/// </summary>
		public const int ItemBorder = 1;
		/// <summary>
		/// Items in display order. Each item's Index is kept equal to its position in this
		/// collection.
		/// </summary>
		private DeviceListItemCollection m_Items = new DeviceListItemCollection();
		/// <summary>
		/// Null when nothing is selected. The highlight that gets drawn comes from the item's own
		/// Selected flag, which the code sets together with this field.
		/// </summary>
		private DeviceListItem m_selectedItem = null;
		private System.ComponentModel.IContainer components = null;

		public DeviceListCtrl()
		{
			InitializeComponent();
		}
		#region Public 
		public DeviceListItemCollection Items
		{
			get
			{
				return m_Items;
			}
		}
		/// <summary>
		/// Detaches all six device handlers before dropping the item, so the removed device no
		/// longer repaints this control. If the item was selected, the selection is cleared and
		/// listeners receive null. The remaining items are then renumbered and the layout is
		/// rebuilt.
		/// </summary>
		public void Remove(DeviceListItem oDli)
		{
			//进行卸载，这一项不再需要接收数据了
			oDli.Device.OnDataArrival -= new DataArrival(Device_OnDataArrival);
			oDli.Device.onBatchProgress -= new EventHandler(Device_onBatchProgress);
			oDli.Device.onTransModeChange -= new TransModeChange(Device_onTransModeChange);
			oDli.Device.onConnectStatusChanged -= new ConnectStatusChanged(Device_onConnectStatusChanged);
			oDli.Device.OnReadingData -= new ReadingData(Device_OnReadingData);
			oDli.Device.onReadingComplete -= new ReadingComplete(Device_onReadingComplete);
			
			if(oDli == SelectedItem)
			{
				m_selectedItem = null;
				FireSelectionChanged(null);
			}

			m_Items.Remove(oDli);
			// Renumbering keeps Index equal to the position. For example, removing item 1 from
			// 0,1,2 turns the old item 2 into item 1.
			for(int i=0;i<m_Items.Count;i++)
			{
				m_Items[i].Index = i;
			}
			RecalculateRects();
			Invalidate();
		}
		/// <summary>
		/// Pass true after the device styles change, so every item rebuilds its value font before
		/// the heights are measured again. False only redoes the layout.
		/// </summary>
		public void Recalculate(bool bStyleChanged)
		{
			if(bStyleChanged)
			{
				for(int i=0;i<m_Items.Count;i++)
				{
					m_Items[i].ResetStyle();
				}
			}
			// Must run after ResetStyle, because MeasureItem measures text with each item's
			// current font.
			RecalculateRects();
			Invalidate();
		}
		/// <summary>
		/// 被选中的Item
		/// </summary>
		public DeviceListItem SelectedItem
		{
			get
			{
				return m_selectedItem;
			}
		}
		/// <summary>
		/// 选中的设备
		/// </summary>
		public Device SelectedDevice
		{
			get
			{
				if(m_selectedItem == null) return null;
				else
				{
					return m_selectedItem.Device;
				}
			}
		}
		/// <summary>
		/// 被选中的Item索引
		/// </summary>
		public int SelectedIndex
		{
			// Gives -1 when nothing is selected.
			get
			{
				if(SelectedItem != null)
					return SelectedItem.Index;
				else
					return -1;
			}
		}

		/// <summary>
		/// 当前选择的通道
		/// </summary>
		public Channel SelectedChannel
		{
			get
			{
				// Looks up the selected device's channel list with the item's ChannelIndex, which
				// starts at 0 and changes on mouse-down.
				if(SelectedDevice == null)
					return null;
				else
					return SelectedDevice.Channels[SelectedItem.ChannelIndex];
			}
		}
		#endregion
		#region Paint
		/// <summary>
		/// The control is filled white first, then each item paints itself at its Bounds. Double
		/// buffering is turned on in InitializeComponent.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			//绘制背景
			e.Graphics.FillRectangle(Brushes.White,ClientRectangle);

			DrawBG(e.Graphics);
			DrawItems(e.Graphics);
		}
		/// <summary>
		/// 擦出背景
		/// </summary>
		private void DrawBG(Graphics g)
		{
		}
		/// <summary>
		/// Also makes a selection when there is none. The first item in list order whose device is
		/// not NotConnected becomes selected, and Invalidate queues another repaint.
		/// </summary>
		private void DrawItems(Graphics g)
		{	
			//画Items
			foreach(DeviceListItem dli in m_Items)
			{
				if(m_selectedItem == null)
				{
					if(dli.Device.ConnectionStatus != ConnectStatus.NotConnected)
					{
						m_selectedItem = dli;
						dli.Selected = true;
						Invalidate();
						FireSelectionChanged(dli);
					}
				}
				dli.Draw(g);
			}			
		}

		#endregion
		#region 与界面绑定及接收数据的操作
		
		/// <summary>
		/// 根据系统进行查询，在点“拖放”标签时，进行查询
		/// </summary>
		/// <param name="oItems"></param>
		public void Bind(DeviceListItemSettingCollection oItems)
		{
			//卸载以前已经绑定的设备
			if(m_Items.Count>0)
			{
				// Remove detaches every handler and lets go of the selection.
				while(m_Items.Count>0)
				{
					Remove(m_Items[0]);
				}
			}

			m_Items.Clear();

			foreach(DeviceListItemSetting oSet in oItems)
			{
				// Each setting becomes one item that holds the setting's device.
				DeviceListItem dli = new DeviceListItem(oSet);

				//记录进度指示
				dli.Device.OnDataArrival += new DataArrival(Device_OnDataArrival);
				dli.Device.onBatchProgress += new EventHandler(Device_onBatchProgress);
				dli.Device.onTransModeChange += new TransModeChange(Device_onTransModeChange);
				dli.Device.onConnectStatusChanged += new ConnectStatusChanged(Device_onConnectStatusChanged);
				dli.Device.OnReadingData += new ReadingData(Device_OnReadingData);
				dli.Device.onReadingComplete +=new ReadingComplete(Device_onReadingComplete);
				//邦定时，先启动监视线程吧
				dli.Index = m_Items.Count;
				// Unlike AddDevice, Bind selects nothing itself. DrawItems picks the first
				// connected item on the next paint.
				dli.Device.StartMonitor();
				m_Items.Add(dli);
			}
			RecalculateRects();
			Invalidate(); //重绘
		}

		private void Device_onReadingComplete(object sender, EventArgs e)
		{
			// Device events can come from a thread other than the UI thread. BeginInvoke sends the
			// same call to the UI thread without waiting, and that second call reaches Invalidate.
			if(this.InvokeRequired)
			{
				ReadingComplete MyCall = new ReadingComplete(Device_onReadingComplete);
				this.BeginInvoke(MyCall,new Object[] {sender,e});

				return;
			}
			//记录完成
			Invalidate();
		}

		private void Device_OnReadingData(object sender, EventArgs e)
		{
			if(this.InvokeRequired)
			{
				ReadingData MyCall = new ReadingData(Device_onReadingComplete);
				this.BeginInvoke(MyCall,new Object[] {sender,e});

				return;
			}
			//记录完成
			Invalidate();
		}

		/// <summary>
		/// Appends one device and leaves the others alone. The first item added to an empty list is
		/// selected at once. The monitor starts only after the handlers are attached and the layout
		/// is done, so its first events reach this control.
		/// </summary>
		public void AddDevice(DeviceListItemSetting oSet)
		{
			DeviceListItem dli = new DeviceListItem(oSet);

			//进行绑定
			dli.Device.OnDataArrival += new DataArrival(Device_OnDataArrival);
			dli.Device.onBatchProgress += new EventHandler(Device_onBatchProgress);
			dli.Device.onTransModeChange += new TransModeChange(Device_onTransModeChange);
			dli.Device.onConnectStatusChanged += new ConnectStatusChanged(Device_onConnectStatusChanged);
			dli.Device.OnReadingData += new ReadingData(Device_OnReadingData);
			dli.Device.onReadingComplete +=new ReadingComplete(Device_onReadingComplete);
			dli.Index = m_Items.Count;
			m_Items.Add(dli);
			RecalculateRects();
			Invalidate(); //重绘

			if(m_Items.Count == 1)
			{
				m_selectedItem = dli;
				dli.Selected = true;
				FireSelectionChanged(dli);
			}
			//启动监视线程
			oSet.Device.StartMonitor();
		}

		private void Device_onConnectStatusChanged(object sender,DeviceStatusEventArgs e)
		{
			if(this.InvokeRequired)
			{
				ConnectStatusChanged MyCall = new ConnectStatusChanged(Device_onConnectStatusChanged);
				this.BeginInvoke(MyCall,new Object[] {sender,e});
				return;
			}
			//完成进度条填充
			Invalidate();
		}

		private void Device_onTransModeChange(object sender,DeviceModeEventArgs e)
		{
			if(this.InvokeRequired)
			{
				TransModeChange MyCall = new TransModeChange(Device_onTransModeChange);
				this.BeginInvoke(MyCall,new Object[] {sender,e});
				return;
			}
			//完成进度条填充
			Invalidate();
		}

		private void Device_onBatchProgress(object sender, EventArgs e)
		{
			if(this.InvokeRequired)
			{
				System.EventHandler MyCall = new EventHandler(Device_onBatchProgress);
				this.BeginInvoke(MyCall,new Object[] {sender,e});
				return;
			}
			//完成进度条填充
			Invalidate();
		}
		private void Device_OnDataArrival(object sender, DeviceRecordEventArgs e)
		{

			// Records that arrive while the device is in BatchBegin mode cause no repaint here.
			// The batch bar is redrawn when onBatchProgress invalidates.
			if(e.m_Device.Mode == DeviceModes.BatchBegin) return;
			if(this.InvokeRequired)
			{
				DataArrival MyCall = new DataArrival(Device_OnDataArrival);
				// Unlike the other handlers, this one uses Invoke, which blocks the device's
				// thread until the UI thread has run the handler.
				this.Invoke(MyCall,new Object[] {sender,e});
				return;
			}
			Invalidate();
		}
		#endregion

		#region Rect
		/// <summary>
		/// 重新计算Rects集合，这个集合中的DeviceListItem的Rect
		/// </summary>
		private void RecalculateRects()
		{			
			// The margin is 5 px. Positions start from AutoScrollPosition, which is zero or
			// negative, so items that are scrolled away are placed above the client area.
			int nMargin = ItemBorder + 4;
			int nY = nMargin + AutoScrollPosition.Y;
			int nX = nMargin + AutoScrollPosition.X;
			int width = ClientRectangle.Width;

			//至少桢率不能小于nMinHeight
			for(int i=0;i< m_Items.Count ;i++)
			{
				// The layout widens to the largest MinWidth when the client is narrower. For
				// example, a 500 px client holding a 2-column item gets 640, and the horizontal
				// scroll range follows.
				if(width <= m_Items[i].MinWidth)
				{
					width = m_Items[i].MinWidth;
				}
			}
			for(int i=0;i< m_Items.Count ;i++)
			{

				int nChannelCount = m_Items[i].Device.Channels.Count;
				// Height = 27 + channels × row height. For example, 2 channels of 100 px give 227.
				// MeasureItem also stores the row height in the item for drawing and hit testing.
				int nHeight = ItemHeadHeight + nChannelCount*m_Items[i].MeasureItem(Handle,ClientRectangle.Width).Height;

				// Every item gets the same width: the chosen width minus both margins.
				m_Items[i].Bounds = new Rectangle(nX,nY,width - nMargin*2,nHeight);
				// The next item starts 8 px below this one: the 5 px margin plus 3.
				nY = nY+nHeight+nMargin+3;
			}

			// The scroll offset is removed again, so the scroll size is the full content height
			// whatever the current scroll position.
			AutoScrollMinSize = new Size(width-nMargin*2,nY-AutoScrollPosition.Y);
		}

		/// <summary>
		/// Returns the hit code of the first item that contains pt, or Client for a point between
		/// items.
		/// </summary>
		private DeviceHitTestCode HitTest(Point pt)
		{
			//再去验证设备的hittest
			foreach(DeviceListItem dli in m_Items)
			{
				if(dli.PtOverMe(pt))
				{
					return dli.HitTest(pt);
				}
			}
			return DeviceHitTestCode.Client;
		}
		#endregion
		#region messages
		/// <summary>
		/// 滚动条滚动处理
		/// </summary>
		/// <param name="se"></param>
		protected override void OnScroll(ScrollEventArgs se)
		{
			// Item positions include the scroll offset, so every scroll or wheel event rebuilds
			// them.
			base.OnScroll (se);
			RecalculateRects();
			Invalidate();
		}
		#endregion
		#region Message handler
		/// <summary>
		/// Returns the first item whose Bounds contain pt, or null.
		/// </summary>
		private DeviceListItem FixItem(Point pt)
		{
			foreach(DeviceListItem dli in m_Items)
			{
				if(dli.PtOverMe(pt))
				{
					return dli;
				}
			}
			return null;
		}
		/// <summary>
		/// A press on an item first moves its channel focus when the point lies on a channel row.
		/// It then selects the item if the item was not already selected. The selection event fires
		/// only when the item changes, not when only the channel changes.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{

			DeviceListItem dli = FixItem(e.Location);
			if(dli!= null)
			{
				int nId = dli.FixChannel(e.Location);
				if(nId!=-1)
				{
					if(nId != dli.ChannelIndex)
					{
						dli.ChannelIndex = nId;
						
					}
					Invalidate();
				}

				if(dli != m_selectedItem)
				{
					if(m_selectedItem != null)
					{
						m_selectedItem.Selected = false;
					}
					m_selectedItem = dli;
					m_selectedItem.Selected = true;
					Invalidate();
					FireSelectionChanged(dli);
				}
			}
			base.OnMouseDown (e);
		}

		private void FireSelectionChanged(DeviceListItem dli)
		{
			if(OnSelectionChanged!= null)
			{
				OnSelectionChanged(dli);
			}
		}
		/// <summary>
		/// 添加滚轮事件，以获得对滚动时刷新
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel (e);
			RecalculateRects();
			Invalidate();
		
		}
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick (e);
		}
		/// <summary>
		/// Only the selected item reacts. Mouse-down has already selected the item under the
		/// pointer, so the double-click reports that item's current channel.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick (e);
			//判断是否在当前项的通道上进行了双击
			if(SelectedItem == null)
			{
				return;
			}

			if(SelectedItem.PtOverMe(new Point(e.X,e.Y)) && onChannelDoubleClick!= null)
			{
				onChannelDoubleClick(SelectedChannel);
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// The layout runs before the base call, so the new client width is used for the item
			// bounds.
			RecalculateRects();
			Invalidate();
			base.OnSizeChanged (e);
		}
		#endregion
		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		private void InitializeComponent()
		{
			// 
			// DeviceListCtrl
			// 
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.DoubleBuffered = true;
			this.Name = "DeviceListCtrl";
			this.Size = new System.Drawing.Size(150, 338);
			this.ResumeLayout(false);

		}
	}
}
