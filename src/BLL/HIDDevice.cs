/*
 * Drives a device over HID. A background loop keeps the connection up, reads fixed-size packets
 * and turns each one into either a live record or a command. Each read fills HIDPakSize + 1 bytes;
 * the first byte is dropped and the packet type is taken from byte 1 of the rest. A start-bulk
 * command switches to a batch download: this loop collects packets into a JSPakPool while
 * ThreadEntryPool, on a second thread, reports progress and then converts the pooled packets to
 * records, and the loop waits for the pool's IsComplete flag before leaving batch mode.
 */
using System;
using garnoTra.Protocol;
using System.Threading;


namespace garnoTra.BLL
{
    public class HIDDevice:Device
    {
        JSHID m_hJSHIDLib;
        public HIDDevice(DeviceConfig oConfig,DeviceListItemSetting oSetting):base(oConfig,oSetting)
        {
            _PortName = string.Format("HID S/N:{0}", oSetting.HIDInfo.SerialNumber);
            m_hJSHIDLib = new JSHID(oSetting.HIDInfo);
            m_hJSHIDLib.OnDisconnected += new EventHandler(m_hJSHIDLib_OnDisconnected);
        }

        /// <summary>
        /// Recording becomes ConnectionError, which the loop only waits on. Connected and
        /// RecordingComplete become NotConnected, which makes the loop try to reconnect. Any other
        /// state is left as it is.
        /// </summary>
        void m_hJSHIDLib_OnDisconnected(object sender, EventArgs e)
        {
            if (ConnectionStatus == ConnectStatus.Recording)
                ConnectionStatus = ConnectStatus.ConnectionError;
            else if (ConnectionStatus == ConnectStatus.Connected || ConnectionStatus == ConnectStatus.RecordingComplete)
                ConnectionStatus = ConnectStatus.NotConnected;
            else return;
        }

        /// <summary>
        /// Opens the device if needed before the base class starts recording. If opening fails, the
        /// status becomes NotConnected and base.StartRecord is not reached.
        /// </summary>
        public override void StartRecord()
        {
            if (Mode != DeviceModes.Normal)
                Mode = DeviceModes.Normal;

            if (!m_hJSHIDLib.IsOpen)
            {
                if (Connect())
                {
                    ConnectionStatus = ConnectStatus.Connected;
                }
                else
                {
                    ConnectionStatus = ConnectStatus.NotConnected;
                    return;
                }
            }
            else
            {
                ConnectionStatus = ConnectStatus.Connected;
            }
            //overrid 你的时候写上这句，也可以不写，但是这个基类的属性就没有用了。
            base.StartRecord();


        }

        public override void StopRecord()
        {
            //overrid 你的时候写上这句，也可以不写，但是这个基类的属性就没有用了。
            base.StopRecord();

        }

        /// <summary>
        /// Runs until EJected is set, and each pass settles the connection before reading.
        /// NotConnected tries Connect and waits a second on failure. Connected or RecordingComplete
        /// with the device no longer open calls DisConnect. ConnectionError and Upgrade wait a
        /// second and skip reading. Only after that does the pass read one packet.
        /// </summary>
        override protected void ThreadEntryInternal()
        {
            while (!EJected)
            {
                #region 检测ConnectionStatus属性的值，判断需要读取数据还是需要连接
                if (ConnectionStatus == ConnectStatus.NotConnected)
                {
                    if (Connect())
                        ConnectionStatus = ConnectStatus.Connected;
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                        continue;

                    }
                }

                if (ConnectionStatus == ConnectStatus.Connected || (ConnectionStatus == ConnectStatus.RecordingComplete))
                {
                    //判断设备的物理连接状态
                    if (!m_hJSHIDLib.IsOpen)
                    {
                        DisConnect();
                        continue;
                    }
                }

                if (ConnectionStatus == ConnectStatus.NotConnected)
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }

                if (ConnectionStatus == ConnectStatus.ConnectionError)
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }

                if (ConnectionStatus == ConnectStatus.Upgrade)
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                    
                #endregion

                if (m_hJSHIDLib.IsOpenHID)
                {
                    // One byte more than the packet size; the Buffer.BlockCopy below drops byte 0
                    // and keeps the next HIDPakSize bytes.
                    byte[] bytRead = new byte[Config.HIDPakSize+1];
                    //数据要通过窗体传出去，结构不统一啦

                    int i = m_hJSHIDLib.Read(bytRead, Config.HIDPakSize + 1);

                    if (i > 0)
                    {
                        byte[] bytRecv = new byte[Config.HIDPakSize];
                        // After the copy, bytRecv[1] holds the packet type. Any type other than
                        // Order, Data_Offline or Data_Online is skipped without a record or an
                        // event.
                        Buffer.BlockCopy(bytRead, 1, bytRecv, 0, Config.HIDPakSize);
                        //0x10,0x20, 0x11, 这三个用来判断设备活动状态的标志
                        if (bytRecv[1] == (byte)JsHIDPackTypes.Order || bytRecv[1] == (byte)JsHIDPackTypes.Data_Offline || bytRecv[1] == (byte)JsHIDPackTypes.Data_Online)
                        {
                            JSHidRecvPack oRecv = new JSHidRecvPack(bytRecv, Config);

                            bytRecv = null;
                            //传出去是为了处理连接状态。
                            FireReadingData();
                            if (oRecv.PakType == JsHIDPackTypes.Order)
                            {
                                #region 下载数据的处理代码
                                // Marks the start of a bulk download. The document is reset and
                                // recording restarted, and Mode becomes BatchBegin. The pool
                                // thread starts as a low-priority background thread, so it cannot
                                // keep the process alive.
                                if (oRecv.Order == JsHIDOrders.ORDER_STARTBULK)
                                {
                                    Document.Reset();
                                    Document.Device.ResetDocument();
                                    Document.Device.StopRecord();
                                    Document.Device.StartRecord();
                                    Mode = DeviceModes.BatchBegin;

                                    int nPakCount = 0;

                                    // Sized by the record count that the start packet announces;
                                    // the pool thread uses this count both for progress and to
                                    // know when to stop.
                                    JSPakPool oPool = new JSPakPool(oRecv.RecordCount);
                                    Thread oThread = new Thread(new ParameterizedThreadStart(ThreadEntryPool));
                                    oThread.IsBackground = true;
                                    oThread.Priority = ThreadPriority.Lowest;

                                    oThread.Start(oPool);

                                    Interval = oRecv.TimeValue;

                                    while (nPakCount < oRecv.RecordCount && m_hJSHIDLib.IsOpenHID)
                                    {

                                        // A zero-length read retries, so this loop only exits on
                                        // RecordCount data packets, an end-of-bulk packet, or the
                                        // device closed by unplugging or ejecting it.
                                        if (m_hJSHIDLib.Read(bytRead, bytRead.Length) != 0)
                                        {
                                            byte[] bytRecv1 = new byte[Config.HIDPakSize];
                                            Buffer.BlockCopy(bytRead, 1, bytRecv1, 0, bytRecv1.Length);
                                            JSHidRecvPack oPak = new JSHidRecvPack(bytRecv1, Config);

                                            if (oPak.Order == JsHIDOrders.ORDER_ENDBULK)
                                            {
                                                break;
                                            }
                                            else if (oPak.Order == JsHIDOrders.ORDER_NEWSECTION)
                                            {
                                                //换阶段，结束原来的充放电，开始 新的
                                                Interval = oPak.TimeValue;
                                                IsNewSection = true;
                                                // Section markers go into the pool too, so the pool
                                                // thread can set Interval and IsNewSection at the
                                                // right point among the records.
                                                oPool.Append(oPak);
                                            }
                                            else if (oPak.Order == JsHIDOrders.ORDER_TIMEVALUE)
                                            {
                                                Interval = oPak.TimeValue;
                                            }
                                            else
                                            {
                                                // Packets with a Status of 128 or above count toward
                                                // RecordCount but are not pooled, so they produce no
                                                // record. ThreadEntryPool covers the gap by counting
                                                // missing slots.
                                                if (oPak.Status < 128)
                                                    oPool.Append(oPak);
                                                nPakCount++;

                                            }

                                        }

                                    }
                                    // Marks the end of input. The pool thread only starts
                                    // converting packets after this, and the loop then polls every
                                    // 500 ms until the pool reports IsComplete.
                                    oPool.EOF = true;
                                    while (!oPool.IsComplete)
                                        Thread.Sleep(500);
                                    Mode = DeviceModes.BatchEnd;

                                    
                                }
                                else if (oRecv.Order == JsHIDOrders.ORDER_TIMEVALUE)
                                {
                                    Interval = oRecv.TimeValue;
                                }
                                else if (oRecv.Order == JsHIDOrders.ORDER_NEWSECTION)
                                {
                                    Interval = oRecv.TimeValue;
                                    IsNewSection = true;
                                }
								#endregion

                                // Every order packet, whether bulk, time value or new section,
                                // ends with recording stopped and ReadingComplete raised.
                                Document.Device.StopRecord();
 
                                FireReadingComplete();
                            }
                            else
                            {
                                Record oRecord = new Record(oRecv, Config.FieldConfiguration);
                                AppendRecord(oRecord);
                                Thread.Sleep(50);
                                FireReadingComplete();
                            }

                            oRecv = null;
                        }
                    }
                        
                }
            }

            if (EJected)
                DisConnect();
        }

        /// <summary>
        /// Runs in two phases. While EOF is false, it only updates Percent every 500 ms from the
        /// pooled count over TotalCount. Once EOF is set, it walks the pool by index. Data packets
        /// become records and count toward TotalCount. Section and time packets set Interval and
        /// are passed over without counting. An index past the end returns null and is counted as a
        /// missing record. Example: TotalCount 3, one packet dropped for its status, pool [data,
        /// new section, data]. Indexes 0 and 2 count 1 and 2, index 3 is null and counts 3, and the
        /// loop stops.
        /// </summary>
        public void ThreadEntryPool(object oPool)
        {
            JSPakPool oPkList = (JSPakPool)oPool;
            int nCount = 0;
            int nPt = 0;

            _BatchStatus = BatchStatusEnum.Cacheging;
            while (!oPkList.EOF)
            {
                // Guards the division, because a start packet announcing zero records would
                // otherwise divide by zero.
                if (oPkList.TotalCount != 0)
                    Percent = oPkList.Count * 100 / oPkList.TotalCount;
                Thread.Sleep(500);
            }
            _BatchStatus = BatchStatusEnum.Processing;
            while (true)
            {
                if (oPkList.EOF && nCount == oPkList.TotalCount)
                    break;
                JSHidRecvPack oPk = oPkList[nPt];
                if (oPk == null)
                {
                    nCount++;
                    nPt++;
                    Percent = nCount * 100 / oPkList.TotalCount;
                    Thread.Sleep(2);
                    continue;
                }
                if (oPk.Order == JsHIDOrders.ORDER_NEWSECTION)
                {
                    Interval = oPk.TimeValue;
                    IsNewSection = true;
                    nPt++;
                    continue;
                }
                else if (oPk.Order == JsHIDOrders.ORDER_TIMEVALUE)
                {
                    nPt++;
                    Interval = oPk.TimeValue;
                    continue;
                }

                Record oRecord = new Record(oPk, Config.FieldConfiguration);

                AppendRecord(oRecord);

                nCount++;
                nPt++;
                Percent = nCount * 100 / oPkList.TotalCount;
            }

            // Releases the HID loop, which is polling this flag.
            oPkList.IsComplete = true;

        }

        protected override bool Connect()
        {
            return m_hJSHIDLib.Open();
        }

        /// <summary>
        /// Sets NotConnected before closing, so the loop's next pass tries to reconnect; always
        /// returns true.
        /// </summary>
        protected override bool DisConnect()
        {
            ConnectionStatus = ConnectStatus.NotConnected;
            m_hJSHIDLib.Close();
            return true;
        }

    }
}
