/*
 * A Device that reads text lines from a serial port on a worker loop. The loop connects with
 * retries and reads CR LF lines, and each line starting with "$" is parsed into a pack. Order
 * packs control bulk downloads, new sections and the interval, while data packs become Records
 * that are appended. During a bulk download, the reader thread fills a JSPakPool while
 * ThreadEntryPool reports progress and then converts the pool into records. The reader waits for
 * the pool to finish before setting BatchEnd. Close swaps in a fresh MyPort, so the next Connect
 * opens a new port object.
 */
using System;
using System.Threading;
using garnoTra.Protocol;
using System.IO.Ports;
using System.Windows.Forms;

namespace garnoTra.BLL
{
    internal class SerialPortDevice : Device
    {
        /// <summary>
        /// Replaced by a new instance on every Close. A reference taken before a disconnect
        /// therefore points at a closed port.
        /// </summary>
        MyPort m_SerialPort;

        /// <summary>
        /// Port settings come from the device config (baud, parity, data bits, stop bits) and the
        /// port name from the list item setting. The port is opened later, by Connect.
        /// </summary>
        public SerialPortDevice(DeviceConfig oConfig, DeviceListItemSetting oSetting)
            : base(oConfig, oSetting)
        {
            _PortName = oSetting.CommPort;
            m_SerialPort = new MyPort(
                                oSetting.CommPort, 
                                (int)oConfig.BaudRate, 
                                (Parity)oConfig.Parity, 
                                oConfig.DataBit, 
                                (StopBits)oConfig.StopBit
                                );

            GC.KeepAlive(m_SerialPort);
            m_SerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(m_SerialPort_ErrorReceived);
            m_SerialPort.PinChanged += new SerialPinChangedEventHandler(m_SerialPort_PinChanged);
        }

        private void m_SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
        }

        private void m_SerialPort_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
        }

        private void m_SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Runs until ejected. Each pass connects if needed, probes the port, reads one line with a
        /// 100 ms timeout and dispatches it.
        /// </summary>
        protected override void ThreadEntryInternal()
        {
            while (true)
            {
                // Ejection is checked first on every pass, so an ejected device disconnects
                // without attempting another read.
                if (EJected)
                {
                    DisConnect();
                    break;
                }
                if (ConnectionStatus == ConnectStatus.NotConnected)
                {
                    // While the port cannot be opened, the loop retries once per second.
                    if (Connect())
                    {
                        ConnectionStatus = ConnectStatus.Connected;
                    }
                    else
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                }

                try
                {
                    // NewLine is set on every pass because Close may have replaced the port. The
                    // short ReadTimeout keeps the loop returning to the ejection check.
                    m_SerialPort.NewLine = "\r\n";
                    m_SerialPort.ReadTimeout = 100;
                    // A closed or hung-up port throws here, so the status is handled below before any
                    // read.
                    int nBytes = m_SerialPort.BytesToRead;
                }
                catch (Exception)
                {
                    // DisConnect sets NotConnected, so Connected or RecordingComplete devices
                    // reconnect on the next pass. A device that was Recording is then set to
                    // ConnectionError after DisConnect, and that order matters, so it does not
                    // reconnect automatically.
                    if (ConnectionStatus == ConnectStatus.Connected || ConnectionStatus == ConnectStatus.RecordingComplete)
                    {
                        DisConnect();
                        continue;
                    }
                    else if (ConnectionStatus == ConnectStatus.Recording)
                    {
                        DisConnect();
                        ConnectionStatus = ConnectStatus.ConnectionError;
                        continue;
                    }
                    else
                    {
                        // NotConnected, ConnectionError (until recording stops) and Upgrade wait.
                        Thread.Sleep(500);
                    }
                    continue;
                }
                string sData = string.Empty;
                try
                {
                    sData = m_SerialPort.ReadLine();
                }
                 catch (TimeoutException)
                {
                    // When the port is no longer open, reading BaseStream throws and the port is
                    // closed and disconnected. Otherwise a timeout just starts the next pass.
                    try
                    {
                        bool bCanRead = m_SerialPort.BaseStream.CanRead;
                    }
                    catch
                    {
                        m_SerialPort.Close();
                        DisConnect();
                    }
                    continue;
                }
                catch (System.IO.IOException)
                {
                    // In Connected or RecordingComplete the device disconnects and reconnects on a
                    // later pass. In every other case sData stays empty, so nothing below is
                    // dispatched.
                    if (ConnectionStatus == ConnectStatus.Connected || ConnectionStatus == ConnectStatus.RecordingComplete)
                    {
                        DisConnect();
                        continue;
                    }
                    // In any other status the port is closed, so the check above handles it.
                    m_SerialPort.Close();
                }
                catch (Exception)
                {
                }
                 

               

                // Only lines beginning with "$" are handled; any other line, including the empty
                // one left by a failed read, is ignored. The fields are separated by ';' and
                // parsed with this device's Config.
                if (sData.StartsWith("$"))
                {
                    // Pak received, order or data pak
                    JSHidRecvPack oPak = new JSHidRecvPack(sData.Split(';'), this.Config);
                    if (oPak.PakType == JsHIDPackTypes.Order)
                    {
                        // order Sequence
                        FireReadingData();
                        if (oPak.Order == JsHIDOrders.ORDER_STARTBULK)
                        {
                            // Batch Reading data
                            Document.Reset();
                            Interval = oPak.TimeValue;

                            int i = 0;
                            Mode = DeviceModes.BatchBegin;
                            // The pool thread starts before reading so it can report caching
                            // progress while packs arrive. It is a background thread, so it does
                            // not keep the process alive.
                            JSPakPool oPakPool = new JSPakPool(oPak.RecordCount);
                            Thread oThread = new Thread(new ParameterizedThreadStart(ThreadEntryPool));
                            oThread.IsBackground = true;
                            oThread.Priority = ThreadPriority.Lowest;
                            oThread.Start(oPakPool);
                            // Read 
                            while (i < oPak.RecordCount)
                            {
                                try
                                {
                                    sData = m_SerialPort.ReadLine();
                                }
                                catch (System.TimeoutException)
                                {
                                    continue;
                                }
                                catch (Exception)
                                {
                                    // The port failed or was closed: the download ends here.
                                    break;
                                }
                                // A hung-up port reads nothing at once: the download ends here too.
                                if (sData == string.Empty)
                                    break;
                                JSHidRecvPack oReceivedPak = new JSHidRecvPack(sData.Split(';'), this.Config);
                                if (oReceivedPak.PakType != JsHIDPackTypes.Order)
                                {
                                    oPakPool.Append(oReceivedPak);
                                    i++;
                                }
                                else
                                {
                                    if (oReceivedPak.Order == JsHIDOrders.ORDER_ENDBULK)
                                    {
                                        break;
                                    }
                                    else if (oReceivedPak.Order == JsHIDOrders.ORDER_NEWSECTION)
                                    {
                                        Interval = oReceivedPak.TimeValue;
                                        IsNewSection = true;
                                        oPakPool.Append(oReceivedPak);
                                    }
                                    else if (oReceivedPak.Order == JsHIDOrders.ORDER_TIMEVALUE)
                                    {
                                        Interval = oReceivedPak.TimeValue;
                                    }
                                }
                            }

                            // Setting EOF moves the pool thread from caching to building records.
                            // The reader then polls every 500 ms until the pool thread marks
                            // IsComplete, so BatchEnd is set only after the records are appended.
                            oPakPool.EOF = true;
                            while (!oPakPool.IsComplete)
                            {
                                Thread.Sleep(500);
                            }

                            Mode = DeviceModes.BatchEnd;
                        }
                        else if (oPak.Order == JsHIDOrders.ORDER_NEWSECTION)
                        {
                            Interval = oPak.TimeValue;
                            IsNewSection = true;
                        }
                        else if (oPak.Order == JsHIDOrders.ORDER_TIMEVALUE)
                        {
                            Interval = oPak.TimeValue;
                        }
                        // Every order line, including a whole bulk download, ends with the
                        // reading-complete notification after the reading-data one.
                        FireReadingComplete();
                    }
                    else
                    {
                        // Non batch record
                        Mode = DeviceModes.Normal;
                        FireReadingData();

                        // Ejection is checked after the pause, so no record is appended once the
                        // device has been ejected.
                        Thread.Sleep(200);

                        if (EJected) break;

                        // The Record constructor scales the device values by each field's Factor
                        // and computes the derived fields from the field configuration.
                        Record oRcd = new Record(oPak, Config.FieldConfiguration);

                        AppendRecord(oRcd);
                        FireReadingComplete();
                    }
                }
            }
            // A break from the live-record path skips the disconnect at the top of the loop, so it
            // is done here under locker. Close then leaves a fresh, unopened port.
            if (EJected)
            {
                lock (locker)
                {
                    DisConnect();
                }
            }
            this.Close();
        }

        #region Auxilary Thead Entry Function
        /// <summary>
        /// thread entry function to process data cached in JSPakPool oPool
        /// </summary>
        /// <param name="oPool"></param>
        public void ThreadEntryPool(object oPool)
        {
            // Works in two phases. First, while packs are cached, Percent tracks Count against
            // TotalCount, for example 250 of 1000 gives 25. The TotalCount check avoids a division
            // by zero.
            JSPakPool oPakPool = (JSPakPool)oPool;
            int nGot = 0;
            int nPoint = 0;

            _BatchStatus = BatchStatusEnum.Cacheging;

            while (!oPakPool.EOF)
            {
                if (oPakPool.TotalCount != 0)
                    Percent = oPakPool.Count * 100 / oPakPool.TotalCount;
                Thread.Sleep(500);
            }
            // In the second phase, order packs advance the index without counting, so Percent
            // reflects data records only. For example, 333 of 1000 gives 33, since the division is
            // integer. With a TotalCount of 0, the loop is skipped once EOF is set.
            _BatchStatus = BatchStatusEnum.Processing;
            // Walks the pool index until all TotalCount data packs are built; a null slot is the
            // end of the pool, as when the end order came before all of them.
            while ((!oPakPool.EOF) || (nGot != oPakPool.TotalCount))
            {
                JSHidRecvPack oReceivedPak = oPakPool[nPoint];
                if (oReceivedPak != null)
                {
                    if (oReceivedPak.Order == JsHIDOrders.ORDER_NEWSECTION)
                    {
                        Interval = oReceivedPak.TimeValue;
                        IsNewSection = true;
                        nPoint++;
                    }
                    else if (oReceivedPak.Order == JsHIDOrders.ORDER_TIMEVALUE)
                    {
                        nPoint++;
                        Interval = oReceivedPak.TimeValue;
                    }
                    else
                    {
                        Record oRcd = new Record(oReceivedPak, Config.FieldConfiguration);
                        AppendRecord(oRcd);
                        nPoint++;
                        nGot++;
                        Percent = nGot * 100 / oPakPool.TotalCount;
                    }
                }
                else
                    break;
            }
            // This releases the reader thread that is polling IsComplete after setting EOF.
            oPakPool.IsComplete = true;
        }
        #endregion

        /// <summary>
        /// Shares the lock with Connect, so a status change and close cannot interleave with an
        /// Open. It always reports success.
        /// </summary>
        protected override bool DisConnect()
        {
            lock (this)
            {
                ConnectionStatus = ConnectStatus.NotConnected;
                Close();
            }
            return true;
        }

        /// <summary>
        /// Before this function is called we have already know the port is (EJed)
        /// what we can do is to close all the ports immediatly
        /// 
        /// </summary>
        public override void EJect()
        {
            // Errors from closing are swallowed because the port may already be gone when ejection
            // is noticed.
            base.EJect();
            try
            {
                this.m_SerialPort.Close();
            }
            catch
            {
            }
        }

        public override void Close()
        {
            try
            {
                this.m_SerialPort.Close();
            }
            catch
            {
            }
            // The old port's finalizer is suppressed before the field is pointed at a new,
            // unopened MyPort built from the same setting and config.
            GC.SuppressFinalize(m_SerialPort);
            m_SerialPort = new MyPort(
                                Setting.CommPort,
                                (int)Config.BaudRate,
                                (Parity)Config.Parity,
                                Config.DataBit,
                                (StopBits)Config.StopBit
                                );
            GC.KeepAlive(m_SerialPort);


            if (!m_SerialPort.IsOpen) return;
            try
            {
                try
                {
                    m_SerialPort.DiscardInBuffer();
                }
                catch
                {
                }

                try
                {
                    m_SerialPort.Close();
                }
                catch
                {
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// MyPort.Open swallows its own exceptions. Success is therefore judged by IsOpen after the
        /// lock, not by the catch.
        /// </summary>
        protected override bool Connect()
        {
            lock (this)
            {
                try
                {
                    m_SerialPort.Open();
                }
                catch
                {
                    return false;
                }
            }
            return m_SerialPort.IsOpen;
        }

        public override void StopRecord()
        {
            base.StopRecord();
        }

        public override void StartRecord()
        {
            base.StartRecord();
        }
    }

    /// <summary>
    /// A SerialPort whose Open and Dispose also switch finalization of the underlying stream off
    /// and back on.
    /// </summary>
    public class MyPort : System.IO.Ports.SerialPort
    {
        public MyPort(string portName, int baudRate, System.IO.Ports.Parity parity, int DataBit, System.IO.Ports.StopBits stopBits)
            : base(portName, baudRate, parity, DataBit, stopBits)
        {
        }

        /// <summary>
        /// Hides SerialPort.Open and swallows any open failure, so callers must check IsOpen. After
        /// a successful open, the stream's finalizer is suppressed.
        /// </summary>
        public void Open()
        {
            try
            {
                base.Open();
                GC.SuppressFinalize(this.BaseStream);
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Re-registers the finalizer that Open suppressed before disposing the base. Either step
        /// may throw, for example when no stream was ever opened, and those errors are ignored.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                GC.ReRegisterForFinalize(this.BaseStream);
            }
            catch
            {
            }
            try
            {
                base.Dispose(disposing);
            }
            catch { }
        }
    }
}
