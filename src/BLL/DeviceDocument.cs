/*
 * Holds one recording's data, either bound to a live Device or read from a binary file. The Device
 * constructor builds a DocField for each config field with default styles and a Channel for each
 * configured channel, then subscribes to the device's mode and progress events and to each
 * channel's new-section event. The file constructor reads a flag, a version, a DeviceConfig, the
 * doc fields and the channels, and leaves the device null. Save writes the same layout back and
 * clears the changed flag. A new section on any channel sets that flag.
 */
using System;
using System.Collections.Generic;
using System.IO;



namespace garnoTra.BLL
{
    public class DeviceDocument
    {
   
        /// <summary>
        /// The result of Load. Exception is also the starting value of FileStatus, so a document
        /// built from a device reports it.
        /// </summary>
        public enum JsFileOpenEnum:int
        {
            Success,
            InvalidFormat,
            InvalidVersion,
            Exception,

        }

        public JsFileOpenEnum FileStatus
        {
            get
            {
                return _FileStatus;
            }
        }

        JsFileOpenEnum _FileStatus = JsFileOpenEnum.Exception;

        bool m_bChanged = false;
        public bool IsChanged
        {
            get
            {
                return m_bChanged;
            }
        }
        public void SetChangedFlag(bool bFlag)
        {
            m_bChanged = bFlag;
        }

        /// <summary>
        /// Written as the first Int32 of every file. Read returns InvalidFormat when the first
        /// Int32 differs.
        /// </summary>
        public const int JsFileFlag = 0xff6677;


        /// <summary>
        /// Written after the flag. Read passes the file's version on to the loaders without
        /// comparing it to this value.
        /// </summary>
        public const int JsFileVersion = 256;
        public event EventHandler OnProgress;
        public event TransModeChange OnDeviceModeChanged;
        public event NewSectionEventHandler onNewSection;
        public event EventHandler OnDocumentReset;
        private string m_FileName = string.Empty;
        public bool IsFromFile = false;
        private Device m_Device;

        private List<DocField> m_Fields = new List<DocField>();

        private List<Record> m_Records = new List<Record>();

        private List<Channel> m_Channels = new List<Channel>();

        private DeviceConfig m_DeviceConfig;

        protected string _PortName = string.Empty;
        /// <summary>
        /// Load runs before the file name is recorded. Exceptions from opening or reading the file
        /// propagate out of the constructor instead of becoming a FileStatus value.
        /// </summary>
        public DeviceDocument(string sFileName)
        {
            this._FileStatus = Load(sFileName);
            m_FileName = sFileName;
            IsFromFile = true;
        }

        public DeviceDocument(Device oDevice)
        {
            m_Device = oDevice;
            m_DeviceConfig = oDevice.Config;


            for (int i = 0; i < oDevice.Config.Fields.Count; i++)
            {
                // Field styles are picked by position. Field i gets FieldTemplate's default style
                // i.
                DocField oDocField = new DocField(oDevice.Config.Fields[i], FieldTemplate.GetDefaultStyle(i));
                this.m_Fields.Add(oDocField);
            }


            this.m_Channels.Clear();
            for (int n = 0; n < oDevice.Config.ChannelCount; n++)
            {
                Channel oChannel = new Channel(this, n + 1);
                this.m_Channels.Add(oChannel);
                // New sections on any channel reach onNewSection and mark the document as changed.
                this.m_Channels[n].onNewSection += new NewSectionEventHandler(DeviceDocument_onNewSection);
              
            }
            m_Device.onTransModeChange += new TransModeChange(m_Device_onTransModeChange);
            m_Device.onBatchProgress += new EventHandler(m_Device_onBatchProgress);
        }

      
      

        void DeviceDocument_onNewSection(object sender, NewSectionEventArgs e)
        {
            if (onNewSection != null)
                onNewSection(sender, e);
            SetChangedFlag(true);
        }

        /// <summary>
        /// Copies the device's percent. Percent fires OnProgress only when the value changes.
        /// </summary>
        void m_Device_onBatchProgress(object sender, EventArgs e)
        {
            this.Percent = m_Device.Percent;
        }

        void m_Device_onTransModeChange(object sender, DeviceModeEventArgs e)
        {
            if (OnDeviceModeChanged != null)
            {
                OnDeviceModeChanged(sender, e);
            }
        }


        public DeviceModes DeviceMode
        {
            // DeviceMode is Normal for a file-loaded document because there is no device to ask.
            get
            {
                // A document loaded from a file has no device, so it is in no download.
                if (m_Device == null)
                    return DeviceModes.Normal;
                return  m_Device.Mode;
            }
        }

        /// <summary>
        /// This document-wide list is separate from the channels' sections. Reset clears it, and
        /// Write does not save it.
        /// </summary>
        public void AppendRecord(Record oRecord)
        {
            this.m_Records.Add(oRecord);
        }



        public List<Channel> Channels
        {
            get
            {
                return this.m_Channels;
            }
            protected set
            {
                m_Channels = value;
            }
        }
        internal List<DocField> Fields
        {
            get
            {
                return this.m_Fields;
            }
        }

        internal List<Record> Records
        {
            get
            {
                return this.m_Records;
            }
        }

        int _Percent = 0;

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
                    if (OnProgress != null)
                        OnProgress(this, new EventArgs());
                }
            }
        }

        public string FileName
        {
            get
            {
                return m_FileName;
            }
            set
            {
                m_FileName = value;
            }
        }

        public Device Device
        {
            get
            {
                return this.m_Device;
            }
        }



        /// <summary>
        /// 设备端口,HID或者串口, string.empty for not connectd
        /// </summary>
        public string PortName
        {
            // A file-loaded document returns the name it stored. A device-backed one always reads
            // the device's current name and ignores any value set here.
            get
            {
                if (IsFromFile)
                    return _PortName;
                return Device.PortName;
            }

            set
            {
                _PortName = value;
            }
        }

        /// <summary>
        /// document title: device name (with serial number when a device is attached), plus " - " + filename when loaded from a file
        /// </summary>
        public string DocTitle
        {
            // For example, a file-loaded document whose config is named T, opened from run1.dat,
            // gets the title "T - run1.dat". The device branch reads the serial number from
            // Setting.HIDInfo whatever the port type.
            get
            {
                string sDocTitle = null;
                if (this.Device == null)
                    sDocTitle = string.Format("{0}", m_DeviceConfig.Name, this.m_FileName);
                else
                    sDocTitle = this.Device.Config.Name + " SN:" + this.Device.Setting.HIDInfo.SerialNumber;
                if (IsFromFile)
                    sDocTitle += string.Format(" - {0}", this.m_FileName);
                return sDocTitle;
            }
        }
        /// <summary>
        /// 设备型号
        /// </summary>
        public string DeviceName
        {
            get
            {
                // A file-loaded document has no device, so the name comes from the config read out
                // of the file.
                if (IsFromFile)
                    return m_DeviceConfig.Name;
                return Device.Config.Name;
            }
        }

        /// <summary>
        /// FileShare.ReadWrite lets other handles keep the file open. The stream is closed even
        /// when Read throws, and the exception still propagates.
        /// </summary>
        public JsFileOpenEnum Load(string sFileName)
        {
            FileStream oStream = new FileStream(sFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            JsFileOpenEnum nRet;
            try
            {
                BinaryReader oReader = new BinaryReader(oStream);
                nRet = Read(oReader);
            }
            finally
            {
                oStream.Close();
                oStream.Dispose();
            }
            return nRet;
        }

        /// <summary>
        /// 从文件中读入
        /// </summary>
        /// <param name="oReader"></param>
        private JsFileOpenEnum Read(BinaryReader oReader)
        {
            int nFlag = oReader.ReadInt32();
            if (nFlag != JsFileFlag)
                return JsFileOpenEnum.InvalidFormat;
            int nVersion = oReader.ReadInt32();
            // A fresh config is used because DeviceConfig.Load appends fields and would otherwise
            // add them to the old ones.
            m_DeviceConfig = new DeviceConfig();
            m_DeviceConfig.Load(oReader, nVersion);
            int nFieldCount = oReader.ReadInt32();
            m_Fields = new List<DocField>();
            for (int i = 0; i < nFieldCount; i++)
            {
                DocField oDocField = new DocField();
                oDocField.Load(oReader, nVersion);
                this.m_Fields.Add(oDocField);
            }


            m_Channels = new List<Channel>();
            int nChannelCount = oReader.ReadInt32();
            for (int i = 0; i < nChannelCount; i++)
            {
                // Channel numbers come from the position in the file, starting at 1, and are
                // assigned before the channel reads its own data.
                Channel oChannel = new Channel(this, i + 1);
                oChannel.Load(oReader, nVersion);

                m_Channels.Add(oChannel);
            }
            // Success does not depend on nVersion. Only a wrong flag produces another result here.
            return JsFileOpenEnum.Success;
        }

        /// <summary>
        /// The writer is flushed before the stream closes. The file name and the cleared changed
        /// flag are set only after a successful write, so if Write throws they stay as they were.
        /// </summary>
        public void Save(string sFileName)
        {
            FileStream oStream = new FileStream(sFileName, FileMode.Create, FileAccess.Write, FileShare.None);
            try
            {
                BinaryWriter oWriter = new BinaryWriter(oStream);
                this.Write(oWriter);
                oWriter.Flush();
            }
            finally
            {
                oStream.Close();
                oStream.Dispose();
            }
            m_FileName = sFileName;
            this.SetChangedFlag(false);
        }

        /// <summary>
        /// The order must match Read: flag, version, config, field count, fields, channel count,
        /// channels. For a device-backed document the config written is the device's own Config.
        /// </summary>
        private void Write(BinaryWriter oWriter)
        {
            oWriter.Write(JsFileFlag);
            oWriter.Write(JsFileVersion);
            this.m_DeviceConfig.Save(oWriter);
            oWriter.Write(m_Fields.Count);
            for (int i = 0; i < this.m_Fields.Count; i++)
            {
                this.m_Fields[i].Save(oWriter);
            }
            oWriter.Write(this.Channels.Count);
            for (int i = 0; i < this.Channels.Count; i++)
            {
                this.Channels[i].Save(oWriter);
            }


        }

        /// <summary>
        /// Clears the file name, the document record list and each channel. Config, fields and the
        /// channel count stay the same. The changed flag is left as it is.
        /// </summary>
        public void Reset()
        {
            this.m_FileName = string.Empty;
            this.m_Records.Clear();

            for (int i = 0; i < this.Channels.Count; i++)
            {
                Channels[i].Reset();
            }

            if (OnDocumentReset != null)
                OnDocumentReset(this, new EventArgs());

        }


    }
}
