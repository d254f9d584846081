/*
 * Models one attached instrument and turns its incoming records into a channel-and-section
 * history. FromConfig picks HIDDevice or SerialPortDevice by port type. The base Connect,
 * DisConnect, Close and command methods do nothing, and the base ThreadEntryInternal throws, so
 * the base class alone cannot talk to hardware. StartMonitor runs ThreadEntry on a background
 * thread until EJect interrupts it. Each record goes through AppendRecord, which finds its channel
 * in the owned DeviceDocument and, while ConnectionStatus is Recording, opens a new section when
 * the status changes. ConnectionStatus, Mode and Percent raise their events only when the value
 * actually changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using garnoTra.Protocol;
namespace garnoTra.BLL
{
    public class Device
    {
        public event DataArrival OnDataArrival;
        public event TransModeChange onTransModeChange;
        public event EventHandler onBatchProgress;
        public event ConnectStatusChanged onConnectStatusChanged;
        public event EventHandler onDocumentReset;
        public event ReadingData OnReadingData;
        public event ReadingComplete onReadingComplete;
        public BatchStatusEnum BatchStatus
        {
            get
            {
                return _BatchStatus;
            }
        }

        /// <summary>
        /// Serialises EJect's disconnect against PrepareUpgrade's switch to Upgrade and Close, so
        /// the two cannot interleave.
        /// </summary>
        protected object locker = new object();

        public readonly DeviceConfig Config;

        public readonly DeviceListItemSetting Setting;

        /// <summary>
        /// Read by PortName and copied into each new document by the constructor and by
        /// ResetDocument.
        /// </summary>
        protected string _PortName = string.Empty;

        private Thread m_threadScan;

        /// <summary>
        /// Starts at 2000 and is overwritten with Config.TimeValue by the main constructor.
        /// AppendRecord uses it as a new section's time step when the record carries no TimeValue.
        /// </summary>
        protected int _Interval = 2000;

        protected bool Lost;

        /// <summary>
        /// Config, Setting and the document stay null here. Channels and AppendRecord therefore
        /// work only on instances built with the other constructor.
        /// </summary>
        public Device()
        {

        }

        private DeviceDocument m_Document;
        /// <summary>
        /// Replacing the document raises onDocumentReset. DeviceListItemSetting listens to it to
        /// put its saved field styles back onto the new document's fields.
        /// </summary>
        public DeviceDocument Document
        {
            get
            {
                return m_Document;
            }
            set
            {
                m_Document = value;
                if (onDocumentReset != null)
                {
                    onDocumentReset(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// Config must be assigned before the document is built, because the DeviceDocument
        /// constructor reads Config.Fields and Config.ChannelCount from this device.
        /// </summary>
        public Device(DeviceConfig oConfig, DeviceListItemSetting oSetting)
        {
            Config = oConfig;
            Setting = oSetting;
            Interval = oConfig.TimeValue;
            m_Document = new DeviceDocument(this);
            // A device-backed document reads Device.PortName live and uses its own stored name
            // only when loaded from a file, so this copy is a stored value only.
            m_Document.PortName = this.PortName;
        }

        public List<Channel> Channels
        {
            get
            {
                return m_Document.Channels;
            }
        }

        protected BatchStatusEnum _BatchStatus = BatchStatusEnum.Normal;
        bool _EJected = false;
        public bool EJected
        {
            get
            {
                return _EJected;
            }
        }
        /// <summary>
        /// The flag is set and any live connection is dropped under the lock. The scan thread is
        /// then woken outside the lock, so the thread does not have to wait for the lock to see the
        /// interrupt. If StartMonitor was never called, m_threadScan is null and the resulting
        /// exception is swallowed by the empty catch.
        /// </summary>
        public virtual void EJect()
        {
            lock (locker)
            {
                _EJected = true;
                if (ConnectionStatus == ConnectStatus.Connected || ConnectionStatus == ConnectStatus.Recording
                    || ConnectionStatus == ConnectStatus.RecordingComplete)
                {
                    this.DisConnect();
                }
            }
            try
            {
                m_threadScan.Interrupt();
            }
            catch
            {

            }
        }

        public void HungUp()
        {
        }
        /// <summary>
        /// Chooses by oSetting.Config.PortType. HID and HID_BLE both give an HIDDevice, SerialPort
        /// gives a SerialPortDevice, and any other type gives null.
        /// </summary>
        public static Device FromConfig(DeviceConfig oConfig, DeviceListItemSetting oSetting)
        {
            if ((oSetting.Config.PortType == PortTypes.HID) || (oSetting.Config.PortType == PortTypes.HID_BLE))
            {
                return new HIDDevice(oConfig, oSetting);
            }
            else if (oSetting.Config.PortType == PortTypes.SerialPort)
            { 
                return new SerialPortDevice(oConfig, oSetting);
            }
           
            else
                return null;
        }
        /// <summary>
        /// ChannelID is 1-based, so a record for channel 2 goes to Channels[1]. While recording, a
        /// new section opens if IsNewSection is set, if the channel has no sections, or if the last
        /// section already holds records and the channel's CurrentRecord status differs from this
        /// record's. For example, a last section of status-1 records followed by a status-3 record
        /// starts a new section. The section takes the name of the StatusCodes entry whose Value
        /// matches; the last match wins, and with no match it keeps "Monitor".
        /// </summary>
        public void AppendRecord(Record oRecord)
        {

            if (ConnectionStatus == ConnectStatus.Recording)
            {
                
                if (IsNewSection ||
                    Channels[oRecord.ChannelID - 1].Sections.Count == 0 ||
                    (Channels[oRecord.ChannelID - 1].Sections[Channels[oRecord.ChannelID - 1].Sections.Count - 1].Records.Count != 0 &&
                    Channels[oRecord.ChannelID - 1].CurrentRecord.Status != oRecord.Status))
                {
                    Section oSection = new Section(Channels[oRecord.ChannelID - 1]);
                    foreach (DeviceStatus oState in Config.StatusCodes)
                    {
                        if (oRecord.Status == oState.Value)
                        {
                            oSection.Name = oState.Name;
                        }
                    }
                    // A record TimeValue of 0 means the record carries no step, so Interval is
                    // used (2000 unless the config sets another value).
                    if (oRecord.TimeValue != 0)
                    {
                        oSection.TimeValue = oRecord.TimeValue;
                    }
                    else
                    {
                        oSection.TimeValue = Interval;
                    }
                    AppendSection(oSection);
                    IsNewSection = false;
                }
                else if (Channels[oRecord.ChannelID - 1].Sections[Channels[oRecord.ChannelID - 1].Sections.Count - 1].Records.Count == 0)
                {
                    foreach (DeviceStatus oState in Config.StatusCodes)
                    {
                        if (oRecord.Status == oState.Value)
                        {
                            Channels[oRecord.ChannelID - 1].Sections[Channels[oRecord.ChannelID - 1].Sections.Count - 1].Name = oState.Name;
                        }
                    }
                }
                 Channels[oRecord.ChannelID - 1].AppendRecord(oRecord);
                
                
            }
            else
            {
                // Outside recording only the channel's latest value is updated, and no section
                // history is kept.
                Channels[oRecord.ChannelID - 1].CurrentRecord = oRecord;
            }




            // Raised on every path, so listeners see live values whether or not recording is on.
            FireDataArrival(oRecord);
        }
        /// <summary>
        /// Routes by the section's 1-based ChannelNo, the same way AppendRecord routes records.
        /// </summary>
        protected Section AppendSection(Section oSection)
        {
            return Channels[oSection.ChannelNo - 1].AppendSection(oSection);
        }
        protected virtual bool Connect()
        {

            return false;
        }
        protected virtual bool DisConnect()
        {

            return false;
        }
        /// <summary>
        /// Does nothing if already recording or if the status is NotConnected, ConnectionError or
        /// Upgrade, so recording starts only from Connected or RecordingComplete. The status change
        /// fires its event before _IsRecording is set, so handlers of that event still read
        /// IsRecording as false.
        /// </summary>
        public virtual void StartRecord()
        {
            if (IsRecording)
                return;
            if (ConnectionStatus == ConnectStatus.NotConnected || ConnectionStatus == ConnectStatus.ConnectionError
                || ConnectionStatus == ConnectStatus.Upgrade)
                return;
            ConnectionStatus = ConnectStatus.Recording;
            _IsRecording = true;

        }

        public void ResetDocument()
        {
            Document = new DeviceDocument(this);
            m_Document.PortName = this.PortName;
        }

        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive. m_threadScan
        /// keeps only the thread most recently started, and that is the one EJect interrupts.
        /// </summary>
        public virtual void StartMonitor()
        {
            m_threadScan = new Thread(this.ThreadEntry);
            m_threadScan.Priority = ThreadPriority.Highest;
            m_threadScan.IsBackground = true;
            m_threadScan.Start();
        }

        /// <summary>
        /// Sets RecordingComplete whatever the previous status was, even if recording never
        /// started.
        /// </summary>
        public virtual void StopRecord()
        {
            _IsRecording = false;
            ConnectionStatus = ConnectStatus.RecordingComplete;
        }

        /// <summary>
        /// Only Connected or RecordingComplete can enter Upgrade, so an active recording is never
        /// cut off here. The status is set before Close, inside the lock.
        /// </summary>
        public virtual void PrepareUpgrade()
        {
            if (ConnectionStatus == ConnectStatus.Connected || ConnectionStatus == ConnectStatus.RecordingComplete)
            {
                lock (locker)
                {
                    ConnectionStatus = ConnectStatus.Upgrade;
                    Close();
                }
            }
        }

        /// <summary>
        /// Returns to NotConnected only from Upgrade; from any other status it does nothing.
        /// </summary>
        public virtual void UpgradeComplete()
        {
            if (ConnectionStatus == ConnectStatus.Upgrade)
            {
                ConnectionStatus = ConnectStatus.NotConnected;
            }
        }

        /// <summary>
        /// These base versions and the firmware and program methods below do nothing and report
        /// false.
        /// </summary>
        public virtual bool Run()
        {
            return false;
        }



        public virtual bool Pause()
        {
            return false;
        }



        public virtual bool Continue()
        {
            return false;
        }



        public virtual bool Stop()
        {
            return false;
        }
        /// <summary>
        /// 更新固件
        /// </summary>
        /// <returns></returns>
        public virtual bool UpdateFirmware()
        {
            return false;
        }
        /// <summary>
        /// 下载程序
        /// </summary>
        /// <returns></returns>
        public virtual bool DownloadProgram()
        {
            return false;
        }
        /// <summary>
        /// 上载设置
        /// </summary>
        /// <returns></returns>
        public virtual bool UploadProgram()
        {
            return false;
        }
        protected PortTypes _PortType;



        public PortTypes PortType
        {
            get
            {
                return _PortType;
            }
        }
        /// <summary>
        /// PortName = COMx or HID-S/N xxxxxxxxxxx
        /// </summary>
        public string PortName
        {
            get
            {
                return _PortName;
            }
        }

        protected bool _IsRecording = false;
        public bool IsRecording
        {
            get
            {
                return _IsRecording;
            }
        }

        protected DeviceModes _Mode;
        public DeviceModes Mode
        {
            get
            {
                return _Mode;
            }
            set
            {
                if (_Mode != value)
                {
                    _Mode = value;
                    FireModeChanged(value);
                }
            }
        }

        protected ConnectStatus _ConnStatus = ConnectStatus.NotConnected;
        /// <summary>
        /// Its event is raised synchronously on whatever thread assigns the status.
        /// </summary>
        public ConnectStatus ConnectionStatus
        {
            get
            {
                return _ConnStatus;
            }
            set
            {
                if (_ConnStatus != value)
                {
                    _ConnStatus = value;
                    FireConnectStatusChange(value);
                }
            }
        }
        /// <summary>
        /// 连接状态文本
        /// </summary>
        public string ConnectionStatusText
        {
            get
            {
                string sRet = string.Empty;
                // RecordingComplete shows as "Connected". A status not listed here gives an empty
                // string.
                switch (ConnectionStatus)
                {
                    case ConnectStatus.Connected:
                    case ConnectStatus.RecordingComplete:
                        sRet = "Connected";
                        break;
                    case ConnectStatus.ConnectionError:
                        sRet = "Error";
                        break;
                    case ConnectStatus.NotConnected:
                        sRet = "Not Connected";
                        break;
                    case ConnectStatus.Recording:
                        sRet = "Recording...";
                        break;
                    case ConnectStatus.Upgrade:
                        sRet = "Upgrading...";
                        break;
                }
                return sRet;
            }
        }
        public virtual void Close()
        {

        }

        protected int _Percent = 0;

        /// <summary>
        /// Each change fires onBatchProgress. The device's document listens to it and copies the
        /// value into its own Percent.
        /// </summary>
        public int Percent
        {
            get
            {
                return _Percent;
            }
            set
            {
                if (_Percent != value)
                {
                    _Percent = value;
                    FireProgress();
                }
            }
        }

        public int Interval
        {
            get
            {
                return _Interval;
            }
            set
            {
                _Interval = value;
            }
        }


        protected bool _IsReading = false;
        public bool IsReading
        {

            get
            {
                return _IsReading;
            }
        }


        /// <summary>
        /// Setting this to true makes the next record taken during recording open a fresh section.
        /// It starts true, so the first recorded record always opens one, and AppendRecord clears
        /// it.
        /// </summary>
        public bool IsNewSection
        {
            get
            {
                return _IsNewSection;
            }
            set
            {
                _IsNewSection = value;
            }
        }


        protected bool _IsNewSection = true;
        public void ThreadEntry()
        {
            // EJect interrupts the thread to wake it from a wait; that ends the thread.
            try
            {
                ThreadEntryInternal();
            }
            catch (ThreadInterruptedException)
            {
            }
        }
        /// <summary>
        /// The base version throws, so StartMonitor on a class that does not override this makes
        /// the monitor thread fail at once.
        /// </summary>
        protected virtual void ThreadEntryInternal()
        {
            throw new Exception("ThreadEntryNotImplented");
        }
        protected void FireModeChanged(DeviceModes oMode)
        {
            if (this.onTransModeChange != null)
            {
                onTransModeChange(this, new DeviceModeEventArgs(this, oMode));
            }
        }



        protected void FireDataArrival(Record oRecord)
        {
            if (OnDataArrival != null)
            {
                OnDataArrival(this, new DeviceRecordEventArgs(this, oRecord));
            }
        }

        protected void FireProgress()
        {
            if (onBatchProgress != null)
            {
                onBatchProgress(this, new EventArgs());
            }
        }


        protected void FireConnectStatusChange(ConnectStatus oStatus)
        {
            if (onConnectStatusChanged != null)
            {
                onConnectStatusChanged(this, new DeviceStatusEventArgs(this, oStatus));
            }
        }



        /// <summary>
        /// The flag is raised before the event, so handlers already see IsReading as true.
        /// FireReadingComplete clears it the same way.
        /// </summary>
        protected void FireReadingData()
        {
            _IsReading = true;
            if (this.OnReadingData != null)
            {
                OnReadingData(this, new EventArgs());
            }
        }


        public void FireReadingComplete()
        {
            _IsReading = false;
            if (this.onReadingComplete != null)
            {
                onReadingComplete(this, new EventArgs());
            }
        }
    }
    /// <summary>
    /// Base for the device event arguments, carrying the device that raised the event.
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        public Device m_Device;
        public DeviceEventArgs(Device oDevice)
        {
            this.m_Device = oDevice;
        }
    }

    public class DeviceRecordEventArgs : DeviceEventArgs
    {
        public Record m_Record;
        public DeviceRecordEventArgs(Device oDevice, Record oRecord)
            : base(oDevice)
        {
            this.m_Record = oRecord;
        }
    }
    public class DeviceModeEventArgs : DeviceEventArgs
    {
        public DeviceModes Mode;
        public DeviceModeEventArgs(Device oDevice, DeviceModes oMode)
            : base(oDevice)
        {
            Mode = oMode;
        }
    }
    public class DeviceStatusEventArgs : DeviceEventArgs
    {
        public ConnectStatus newStatus;
        public DeviceStatusEventArgs(Device oDevice, ConnectStatus oNewStatus)
            : base(oDevice)
        {
            newStatus = oNewStatus;
        }
    }
}
