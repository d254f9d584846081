/*
 * Draws one device as a header strip followed by one panel per channel, and maps points back to
 * channels. The owning list sets Bounds, which also places the header, after MeasureItem has
 * stored the channel height. Drawing and FixChannel then use that stored height. Each channel
 * panel shows one of three things, depending on connection status and mode: the configured fields
 * in a grid of ColumnCount columns, an offline caption, or a batch progress bar. Pens, brushes and
 * most fonts are static and shared; the value font belongs to the item and ResetStyle rebuilds it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using garnoTra.BLL;
using garnoTra.Properties;


namespace garnoTra.Controls
{
	/// <summary>
	/// DeviceListCtrlItem 的摘要说明。
	/// </summary>
	public class DeviceListItem
	{
		#region 样式字体，静态
		
		//用于外框的样式
		public static Pen PenBorder = new Pen(Color.FromArgb(90,90,90),1);
		/// <summary>
		/// The static drawing objects here are created once and shared by every item.
		/// </summary>
		public static Pen PenChannelBorder = new Pen(Color.FromArgb(205,205,205),1);

		public static Font FontDeviceName = new Font("Arial",11,FontStyle.Bold);
		public static Font FontValue = new Font("Arial",9);
		public static Font FontChannelNo = new Font("Arial",9,FontStyle.Bold);// 通道编号字体
		
		//用于Header
		public static Brush BrushHeaderNormal = new SolidBrush(SystemColors.ButtonFace);
		public static Brush BrushHeaderNormalFont = new SolidBrush(Color.Black);
		public static Brush BrushHeaderSelected = new SolidBrush(SystemColors.Highlight);
		public static Brush BrushHeaderSelectedFont = new SolidBrush(SystemColors.HighlightText);
		
		public static Brush BrushChannelSelected = new SolidBrush(ControlPaint.LightLight(Color.LightBlue));

		//读数的Brush
		public static Font FontField = new Font("Arial",20,FontStyle.Regular);
		public static Font FontStatus = new Font("Arial",10,FontStyle.Regular);
		public static Font FontStatusBig = new Font("Arial",28,FontStyle.Bold);

		//显示情况用的Brush
		public static Brush BrushBmp = new TextureBrush(Resources.brush2);
		/// <summary>
		/// Fills for the channel panel: BrushBmp for live data, BrushBmpOffline when not connected
		/// and BrushBmpError on a connection error. BrushBmpFont paints the field text.
		/// </summary>
		public static Brush BrushBmpOffline = new TextureBrush(Resources.brush);
		public static Brush BrushBmpError = new TextureBrush(Resources.brush5);
		
		public static Brush BrushBmpFont = new TextureBrush(Resources.Brush3);

		#endregion		

		/// <summary>
		/// Source of the style, field list, configuration and port details that the drawing code
		/// reads.
		/// </summary>
		private DeviceListItemSetting DeviceSetting;
		
		/// <summary>
		/// Set by the list control. It controls the header colour and whether the channel focus
		/// rectangle is drawn.
		/// </summary>
		public bool Selected;
		private Rectangle m_Rectangle;
		/// <summary>
		/// The top strip of Bounds, ItemHeadHeight tall. Bounds and Move keep it in step.
		/// </summary>
		private Rectangle m_rctHeader;
		/// <summary>
		/// Index into Device.Channels of the focused channel, starting at 0.
		/// </summary>
		private int m_ChannelIndex;
		/// <summary>
		/// Position in the owning list, which the list keeps up to date.
		/// </summary>
		private int _Index;
		/// <summary>
		/// This starts at ItemRowHeight and is replaced every time MeasureItem runs. FixChannel and
		/// DrawHeader both read it.
		/// </summary>
		private int ChannelHeight = DeviceListCtrl.ItemRowHeight;
		/// <summary>
		/// Value font built from the style's face, size and style. ResetStyle disposes it and
		/// builds a new one.
		/// </summary>
		Font FontFieldStyle;

		public Device Device;
		public DeviceListItem(DeviceListItemSetting oDeviceSet)
		{
			DeviceSetting = oDeviceSet;
			Device = oDeviceSet.Device;
			FontFieldStyle = new Font(oDeviceSet.Style.FontFace,oDeviceSet.Style.FonstSize,oDeviceSet.Style.FontStyle);
		}

		#region 公共属性
		public int ChannelIndex
		{
			get
			{
				return m_ChannelIndex;
			}
			set
			{
				m_ChannelIndex = value;
			}
		}

		public int Index
		{
			get
			{
				return _Index;
			}
			set
			{
				_Index = value;
			}
		}

		/// <summary>
		/// 判断pt指定的坐标是否在这个Item里面
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		public bool PtOverMe(Point pt)
		{
			return m_Rectangle.Contains(pt);
		}
		#endregion
		
		#region 与绘制相关的动作
		/// <summary>
		/// 当前Item占据的区域
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				return m_Rectangle;
			}
			set
			{
				// Setting Bounds also recomputes the header strip, so header hit tests and drawing
				// follow the new position.
				m_Rectangle = value;
				m_rctHeader = new Rectangle(m_Rectangle.Left,m_Rectangle.Top,m_Rectangle.Width,DeviceListCtrl.ItemHeadHeight); 
			}
		}

		/// <summary>
		/// 最小的宽度
		/// </summary>
		public int MinWidth
		{
			get
			{
				// For example, a 3-column style needs 960 px. The list widens its layout to the
				// largest of these values.
				return DeviceSetting.Style.ColumnCount * 320;
			}
		}
		
		/// <summary>
		/// 移动位置
		/// </summary>
		/// <param name="oRect"></param>
		public void Move(Rectangle oRect)
		{
			// Same effect as setting Bounds.
			m_Rectangle = oRect;			
			m_rctHeader = new Rectangle(m_Rectangle.Left,m_Rectangle.Top,m_Rectangle.Width,DeviceListCtrl.ItemHeadHeight);
		}

		public void ResetStyle()
		{
			// Call this after the style changes and before MeasureItem, because the row height is
			// measured with this font.
			FontFieldStyle.Dispose();
			FontFieldStyle = new Font(DeviceSetting.Style.FontFace,DeviceSetting.Style.FonstSize,DeviceSetting.Style.FontStyle);         
		}

		/// <summary>
		/// 判断点击坐标
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		public DeviceHitTestCode HitTest(Point pt)
		{
			// Only the header is told apart. Any other point, inside or outside the item, gives
			// Client.
			if(m_rctHeader.Contains(pt))
			{
				return DeviceHitTestCode.DeviceHeader;
			}
			return DeviceHitTestCode.Client;
		}
		
		/// <summary>
		/// 计算每个通道所占区域的大小
		/// </summary>
		public int RequiredChannelHeight
		{
			get
			{
				return ChannelHeight;
			}
		}

		/// <summary>
		///  去判断某点pt所在的通道ID
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		public int FixChannel(Point pt)
		{
			// A point outside the item gives -1.
			if(false == PtOverMe(pt))
			{
				return -1;
			}
			for(int i=0;i< Device.Channels.Count;i++)
			{
				// Rows are counted from the header's bottom in steps of the measured channel
				// height. With a header bottom of 32 and a height of 120, y = 200 gives (200 - 32)
				// / 120 = 1. A point in the header gives a difference between -27 and 0, which
				// integer division truncates to 0.
				int j = (pt.Y - m_rctHeader.Bottom)/RequiredChannelHeight;
				// A row at or past Device.Config.ChannelCount, or a device with no channels, gives
				// -1.
				if(j<Device.Config.ChannelCount)
				{
					return j;
				}
			}
			return -1;
		}
		
		
		/// <summary>
		/// 通用绘制
		/// </summary>
		/// <param name="g"></param>
		public void Draw(Graphics g)
		{
			//填充背景
			g.FillRectangle(SystemBrushes.ControlLight,Bounds);
			//绘制标题
			DrawHeader(g);

			//再给完成的框上画3D框
			ControlPaint.DrawBorder3D(g,Bounds,Border3DStyle.Raised);
		}
		
		/// <summary>
		/// 绘制标题区域的信息
		/// </summary>
		/// <param name="g"></param>
		private void DrawHeader(Graphics g)
		{			
			//确定属性
			Rectangle rct = m_rctHeader;
			// A selected header gets the highlight fill and one line of caption text. An
			// unselected one gets the button-face fill, with a light copy of the text 2 px down
			// and right and a dark copy 1 px back, which gives an embossed look.
			Brush oBrush = BrushHeaderNormal;
			if(Selected)
			{
				oBrush = BrushHeaderSelected;
			}
			
			//填充背景
			g.FillRectangle(oBrush,rct);
		
			
			//设置文本绘制方位
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Near;
			sf.LineAlignment = StringAlignment.Center;
		
			//标题文本
			string sText = DeviceSetting.FileName;
			// HID and HID_BLE ports show only the serial number. Other ports also show the
			// CommPort value in brackets.
			if(DeviceSetting.Config.PortType == PortTypes.HID || DeviceSetting.Config.PortType == PortTypes.HID_BLE)
				sText += "  S/N:" + DeviceSetting.HIDInfo.SerialNumber;
			else
				sText += "  ("+DeviceSetting.CommPort+") S/N:" + DeviceSetting.HIDInfo.SerialNumber;

			if(Selected)
			{
				rct.Offset(2,2);
				g.DrawString(sText,FontDeviceName,SystemBrushes.ActiveCaptionText,
					new RectangleF(rct.Left ,rct.Top,rct.Width,rct.Height),sf);
			}
			else
			{
				rct.Offset(2,2);
				g.DrawString(sText,FontDeviceName,SystemBrushes.ControlLightLight,
					new RectangleF(rct.Left ,rct.Top,rct.Width,rct.Height),sf);
				rct.Offset(-1,-1);
				g.DrawString(sText,FontDeviceName,SystemBrushes.ControlDarkDark,
					new RectangleF(rct.Left ,rct.Top,rct.Width,rct.Height),sf);
			}
			sf.Dispose();
			
			//绘制状态灯
			Rectangle rctLight = new Rectangle(m_rctHeader.Right - 70+16,m_rctHeader.Top,70,m_rctHeader.Height);
			DrawSignalLight(g,rctLight);

			//绘制每一个通道（从channel偏移开始）
			int Top = m_rctHeader.Bottom;
			int Left = m_rctHeader.Left;
			for(int i=0;i< Device.Channels.Count;i++)
			{	
				// rct.Width is still the header width, because the earlier offsets moved rct
				// without resizing it.
				Rectangle oRect = new Rectangle(Left,Top,rct.Width,RequiredChannelHeight);
				// The channel number is drawn only for devices with more than one channel.
				// MeasureItem reserves its height under the same condition.
				DrawChannel(g,oRect,i,(Device.Channels.Count>1));//设计中应根据标志进行判断，如果在读取阶级，则不显示
				Top+=oRect.Height;
			}
		}


		/// <summary>
		/// 绘制CFG，记录，连接状态
		/// </summary>
		/// <param name="g"></param>
		/// <param name="rctBorder"></param>
		private void DrawSignalLight(Graphics g,Rectangle rctBorder)
		{
			Rectangle rct;
			Brush oBrushOn = Brushes.GreenYellow;
			Brush oBrushError = Brushes.Red;
			//画CFG状态			
			int nSize = 18;	//信号灯大小
			int nPadding = 8;//两个信号灯的间距
				
			// The lights are centred vertically in the header.
			int y0 = rctBorder.Top + rctBorder.Height/2 - nSize/2;
			int x0 = rctBorder.Left;
		
			rct = new Rectangle(x0,y0,nSize,nSize);
		
			// The first light shows the connection: gray when not connected, green-yellow when
			// connected or when recording is complete, red on error, and a green-yellow play
			// triangle while recording.
			if(Device.ConnectionStatus == ConnectStatus.NotConnected)
			{
				DrawCircle3D(g,rct,Brushes.Gray);
			}
			else if(Device.ConnectionStatus == ConnectStatus.Connected || Device.ConnectionStatus == ConnectStatus.RecordingComplete)
			{
				DrawCircle3D(g,rct,oBrushOn);
			}
			else if (Device.ConnectionStatus == ConnectStatus.ConnectionError)
			{
				DrawCircle3D(g,rct,oBrushError);
			}
			else if(Device.ConnectionStatus == ConnectStatus.Recording)
			{
				Point[] points = new Point[3];
				points[0] = new Point(rct.Left,rct.Top);
				points[1] = new Point(rct.Right,rct.Top + rct.Height/2);
				points[2] = new Point(rct.Left,rct.Bottom);
				g.FillPolygon(oBrushOn,points);
				g.DrawPolygon(Pens.Gray,points);
				g.DrawLine(SystemPens.ButtonHighlight,points[1],points[2]);
			}
				
			// The second light sits 26 px to the right and shows reading activity: gray when not
			// connected, green-yellow while reading outside BatchBegin mode, dark green otherwise.
			x0+=rct.Width + nPadding;
			rct = new Rectangle(x0,y0,nSize,nSize);

			if(Device.ConnectionStatus == ConnectStatus.NotConnected)
			{
				DrawCircle3D(g,rct,Brushes.Gray);
			}
			else if(Device.IsReading && Device.Mode != DeviceModes.BatchBegin)
			{
				DrawCircle3D(g,rct,Brushes.GreenYellow);
			}
			else
			{
				DrawCircle3D(g,rct,Brushes.DarkGreen);
			}
		}
		
		private void DrawCircle3D(Graphics g,Rectangle rct,Brush oBrush)
		{
			g.FillEllipse(oBrush,rct);
			g.DrawEllipse(SystemPens.ControlDark,rct);
			// The light arc covers half the rim, starting at -45 degrees and sweeping 180 degrees
			// clockwise, as a highlight edge.
			g.DrawArc(SystemPens.ControlLightLight,rct,-45,180);
		}

		/// <summary>
		/// 绘制通道信息------------------------
		/// </summary>
		/// <param name="g"></param>
		/// <param name="rct"></param>
		/// <param name="nChannelNo"></param>
		/// <param name="bDrawNo">是否绘制编号</param>
		private void DrawChannel(Graphics g,Rectangle rct,int nChannelNo,bool bDrawNo)
		{
			// The focus rectangle appears only on the focused channel of the selected item, inset
			// 6 by 4 px.
			if(nChannelNo == m_ChannelIndex && Selected)
			{
				Rectangle rct3 = rct;
				rct3.Inflate(-6,-4);
				ControlPaint.DrawFocusRectangle(g,rct3,Color.Blue,Color.White);
			}

			// The panel is inset 10 by 8 px. Its fill is chosen in this order: offline, error,
			// white for batch mode, otherwise the live texture.
			rct.Inflate(new Size(-10,-8));

			//绘池
			if(Device.ConnectionStatus == ConnectStatus.NotConnected )
			{
				g.FillRectangle(BrushBmpOffline,rct);
			}
			else if(Device.ConnectionStatus == ConnectStatus.ConnectionError)
			{
				g.FillRectangle(BrushBmpError,rct);
			}
			else if(Device.Mode == DeviceModes.BatchBegin)
			{
				g.FillRectangle(Brushes.White,rct);
			}
			else
			{
				g.FillRectangle(BrushBmp,rct);
			}

			//画框
			ControlPaint.DrawBorder3D(g,rct,Border3DStyle.Sunken);
	
			//画实值
			if(Device.Mode != DeviceModes.BatchBegin)
			{
				// A 10 px strip at the top holds the channel title. When no title is drawn its
				// height is set to 0, so the value area starts at the top.
				RectangleF rctd = new RectangleF(rct.Left+5,rct.Top+4,rct.Width-10,10);
			
				//画通道标题
				if(bDrawNo)
				{
					rctd.Height = 10;
					g.DrawString("Channel "+Device.Channels[nChannelNo].ChannelNo.ToString(),
						FontChannelNo,Brushes.Black,rctd.X,rctd.Y);
				}
				else
				{
					rctd.Height = 0;
				}

				//去画cell值
				RectangleF rct1 = new RectangleF(rctd.Left,rctd.Bottom,rctd.Width,rct.Bottom - rctd.Bottom);
				
				// Columns share the width with a 10 px gap per column. For example, 600 px and 2
				// columns give fields (600 - 20) / 2 = 290 px wide, starting at X and X + 300.
				float nFieldWidth = (rct1.Width-10*DeviceSetting.Style.ColumnCount)/DeviceSetting.Style.ColumnCount;//
				float[] nFieldLefts = new float [DeviceSetting.Style.ColumnCount];
				for(int i=0;i<DeviceSetting.Style.ColumnCount;i++)
				{
					nFieldLefts[i] = rct1.X+i*(nFieldWidth+10);
				}

				// Values are drawn only in the three connected states. An error state shows only
				// the error texture.
				if(Device.ConnectionStatus == ConnectStatus.Recording 
					|| Device.ConnectionStatus == ConnectStatus.Connected
					|| Device.ConnectionStatus == ConnectStatus.RecordingComplete)
				{
					System.Drawing.Text.TextRenderingHint old = g.TextRenderingHint;
					// Grid-fitted text is used while the values are drawn, and the previous hint
					// is restored afterwards.
					g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

					//计算标签的最大和最小长度
					float minPre = 0, maxPre = 0;
					// Measures each field label plus a space to find the longest. minPre is
					// subtracted and then added back, so the first tab stop is the longest label
					// plus 10 px.
					for(int j = 0; j < DeviceSetting.Fields.Length; j++)
					{
						float preStrSize = g.MeasureString(DeviceSetting.Config.FieldConfiguration[DeviceSetting.Fields[j]].Name + " ", this.FontFieldStyle).Width;
						if(j == 0) { minPre = preStrSize; maxPre = preStrSize; }
						else
						{
							if(preStrSize < minPre) minPre = preStrSize;
							if(preStrSize > maxPre) maxPre = preStrSize;
						}
					}

					StringFormat sfvalue = new StringFormat();
					// Tab stops are relative to each other. The value column starts at the first
					// stop, and the units start one sample-number width after it.
					sfvalue.SetTabStops(0, new Single[]{maxPre - minPre + minPre + 10, g.MeasureString(".00000 ", this.FontFieldStyle).Width});

					//画每一个field
					for(int i=0;i<DeviceSetting.Fields.Length;i++)
					{
						// Fields fill the rows from left to right. With 3 columns, field 4 goes to
						// row 1, column 1.
						int nCol = i%DeviceSetting.Style.ColumnCount;
						int nRow = i/DeviceSetting.Style.ColumnCount;
						
						//得到field
						Field oField = DeviceSetting.Config.FieldConfiguration[DeviceSetting.Fields[i]];

                        string s = string.Empty;
                        // An empty m_Data means there is no record yet, so only the label and the
                        // units are shown.
                        if (Device.Channels[nChannelNo].CurrentRecord.m_Data != string.Empty)
                        {
                            s = string.Format("{0} :\t{1}\t{2}", oField.Name,
                                Device.Channels[nChannelNo].CurrentRecord.m_values[oField.Index].ToString(Device.Config.Fields[oField.Index].Format),
                                oField.Units);
                        }
                        else
                        {
                            s = string.Format("{0} :\t{1}\t{2}", oField.Name,
                                string.Empty, oField.Units);
                        }

						// The row pitch is this line's measured height, truncated, plus 5 px. It
						// is measured again for each field.
						float height = (int)g.MeasureString(s, FontFieldStyle).Height + 5;
						g.DrawString(s,FontFieldStyle,BrushBmpFont,nFieldLefts[nCol],rct1.Y+nRow*height + 5,sfvalue);
					}
					sfvalue.Dispose();
					g.TextRenderingHint = old;
				}
			}

			//画OffLine状态
			if(Device.ConnectionStatus == ConnectStatus.NotConnected)
			{
				// The offline caption is centred over the whole inset panel, on top of whatever
				// was drawn before.
				StringFormat fm = new StringFormat();
				fm.Alignment = StringAlignment.Center;
				fm.LineAlignment = StringAlignment.Center;			
				g.DrawString(Resources.DeviceStatusOffline,FontStatusBig,Brushes.Gray,rct,fm);
				fm.Dispose();
			}

			//画批量测试状态
			if(Device.Mode == DeviceModes.BatchBegin)
			{
				// The bar is 30 px tall, centred vertically and inset 40 px on each side. Its fill
				// width is Percent of the bar in integer maths: a 200 px bar at 45 fills 90 px.
				Rectangle rctBatch = new Rectangle(rct.Left+40,rct.Top+(rct.Height-30)/2,rct.Width-80,30);
				StringFormat fm = new StringFormat();
				fm.Alignment = StringAlignment.Center;
				fm.LineAlignment = StringAlignment.Center;
				Brush brushWidth = new SolidBrush(Color.FromArgb(240,Color.YellowGreen));
				g.DrawRectangle(Pens.Black,rctBatch);
				g.FillRectangle(brushWidth,new Rectangle(rctBatch.Left,rctBatch.Top,rctBatch.Width*Device.Percent/100,rctBatch.Height));
				g.DrawString(string.Format("{0}%",Device.Percent),SystemFonts.MessageBoxFont,Brushes.Black,rctBatch,fm);
				// Moves up one bar height, so the receiving or processing caption sits just above
				// the bar.
				rctBatch.Offset(0,-rctBatch.Height);
				g.DrawString(Device.BatchStatus == BatchStatusEnum.Cacheging?Resources.TxtReceiving:Resources.TxtProcessing,SystemFonts.MessageBoxFont,Brushes.Black,rctBatch,fm);
				brushWidth.Dispose();
				fm.Dispose();
			}
		}

		/// <summary>
		/// 计算一个标准的Item大小(高度和宽度 -flows) 重要！
		/// </summary>
		/// <returns></returns>
		public Size MeasureItem(IntPtr hWnd,int nWidth)
		{
			int nSpaceVertical = 5; //行之间的垂直间隔
			//计算出columns的行数
			int row = DeviceSetting.Fields.Length/DeviceSetting.Style.ColumnCount;
			if(DeviceSetting.Fields.Length%DeviceSetting.Style.ColumnCount != 0)
			{
				row++;
			}

			// A Graphics object made from the window handle measures the text, and it is disposed
			// before the height is computed.
			Graphics g = Graphics.FromHwnd(hWnd);
			//计算出每列的单钱的高度
			float minHeight = g.MeasureString("Cell1\t123",FontFieldStyle).Height;

			//标题
			int minHeaderHeight = 0;//必有标题高度
			if(Device.Channels.Count>1)
			{
				//有通道编号的话，再加上编号的高度
				minHeaderHeight = (int)g.MeasureString("Channel",FontChannelNo).Height;
			}
			g.Dispose();


			//计算出步LED值占用的高度：(n*(m+y))+(title)
			ChannelHeight = row * ((int)minHeight + nSpaceVertical) + minHeaderHeight + 30;
			if(ChannelHeight < DeviceListCtrl.ItemRowHeight) ChannelHeight = DeviceListCtrl.ItemRowHeight;
			return new Size(nWidth,ChannelHeight);

		}
		#endregion
	}
}
