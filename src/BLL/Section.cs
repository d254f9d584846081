/*
 * A Section is one run of records inside a channel. It has a name, by default "Monitor" and
 * otherwise a status name from the device, and a time step in milliseconds. AppendRecord gives
 * each record an AbstractTime in seconds, and FindRecordByTime maps a time back to the nearest
 * record index. SelectedIndex tracks one chosen record and fires SelectedIndexChanged on change.
 * Save and Load write and read the name, step, record count and records in that order.
 */
using System;
using System.Collections.Generic;



namespace garnoTra.BLL 
{
    public class Section
    {




        /// <summary>
        /// The time step starts as the device config's TimeValue.
        /// </summary>
        public Section(Device oDevice, Channel oChannel)
        {
            m_Device = oDevice;
            m_Channel = oChannel;
            _TimeValue = m_Device.Config.TimeValue;
        }



        /// <summary>
        /// When the channel has no device, the time step stays at 2000.
        /// </summary>
        public Section(Channel oChannel)
        {
            m_Device = oChannel.Device;
            m_Channel = oChannel;
            if (m_Device == null)
                return;
            _TimeValue = m_Device.Config.TimeValue;
        }


        public event DataArrival OnDataArrival;

        int _Index = 0;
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
        /// Set from outside this class. AppendRecord raises OnDataArrival only while it is set, and
        /// takes the device for the event from this document.
        /// </summary>
        DeviceDocument m_Doc;



        public DeviceDocument Document
        {
            get
            {
                return m_Doc;
            }
            set
            {
                m_Doc = value;
            }
        }


        Channel m_Channel;



        public Channel Channel
        {
            get
            {
                return m_Channel;
            }
            set
            {
                m_Channel = value;
            }
        }


        Device m_Device;

        List<Record> lstRecords = new List<Record>();
        /// <summary>
        /// -1 means nothing is selected, and SelectedRecord then returns null. Other values are not
        /// checked against Records.
        /// </summary>
        int _SelectedIndex = -1;
        public int SelectedIndex
        {
            get
            {
                return _SelectedIndex;
            }
            set
            {
                if (_SelectedIndex != value)
                {
                    _SelectedIndex = value;
                    FireSelectedIndexChanged();
                }
            }
        }

        public Record SelectedRecord
        {
            get
            {
                if (this.SelectedIndex == -1)
                    return null;
                return Records[SelectedIndex];
            }
        }

        private void FireSelectedIndexChanged()
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, new EventArgs());
        }


        int _TimeValue = 2000;
        public int TimeValue
        {
            get
            {
                return _TimeValue;
            }
            set
            {
                _TimeValue = value;
            }
        }

        public event System.EventHandler SelectedIndexChanged;

        public int ChannelNo
        {
            get
            {
                return this.m_Channel.ChannelNo;
            }
        }


        string _Name = "Monitor";

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }


        /// <summary>
        /// Rules are tried in order. A device timestamp in milliseconds wins, so TimeStmp 2500
        /// gives 2.5 s. Otherwise the first record gets 0. In BatchBegin or Loding mode, or
        /// whenever TimeValue is non-zero, a record gets the previous time plus the step, so 4.0
        /// with a step of 2000 gives 6.0. With a zero step it falls back to wall-clock time. Every
        /// path after the first record except the timestamp one reads m_Device.Mode, so the section
        /// needs a device there.
        /// </summary>
        public void AppendRecord(Record oRecord)
        {
            if (oRecord.TimeStmp != 0)
            {
                oRecord.AbstractTime = oRecord.TimeStmp / 1000.0f;
            }
            else if (lstRecords.Count == 0)
            {
                oRecord.AbstractTime = 0;
            }
            else if (m_Device.Mode == DeviceModes.BatchBegin || m_Device.Mode == DeviceModes.Loding)
            {
                oRecord.AbstractTime = lstRecords[lstRecords.Count - 1].AbstractTime + this._TimeValue / 1000.0f;
            }
            else if (TimeValue != 0)
            {
                oRecord.AbstractTime = lstRecords[lstRecords.Count - 1].AbstractTime + this._TimeValue / 1000.0f;
            }
            else
            {
                // 计算相对时间,s
                TimeSpan oSpan = oRecord.m_dt.Subtract(lstRecords[0].m_dt);
                float n = 0.0f;
                // Whole seconds since the first record plus the millisecond part rounded to a
                // quarter. For example, a span of 3.700 s has 700 ms, which is at least 625,
                // giving 3.75. Under 125 ms adds nothing.
                if (oSpan.Milliseconds >= 875)
                    n = 1.0f;
                else if (oSpan.Milliseconds >= 625 && oSpan.Milliseconds < 875)
                    n = 0.75f;
                else if (oSpan.Milliseconds >= 375 && oSpan.Milliseconds < 625)
                    n = 0.5f;
                else if (oSpan.Milliseconds >= 125 && oSpan.Milliseconds < 375)
                    n = 0.25f;
                oRecord.AbstractTime = (int)oSpan.TotalSeconds + n;
            }
            lstRecords.Add(oRecord);
            // The record is kept even without a document. Only the event is skipped.
            if (Document == null)
                return;

            if (OnDataArrival != null)
            {
                OnDataArrival(this, new DeviceRecordEventArgs(m_Doc.Device, oRecord));
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="fTime">-1找不到</param>
        /// <returns></returns>
        public int FindRecordByTime(float fTime)
        {
            // Times at or before the first record give 0, and times at or after the last give the
            // last index, so -1 comes only from an empty list. The scan assumes AbstractTime rises
            // through the list.
            int nIndex = -1;
            if (lstRecords.Count == 0)
                return nIndex;
            if (this.lstRecords[0].AbstractTime >= fTime)
            {
                return 0;
            }
            else if (this.lstRecords[lstRecords.Count - 1].AbstractTime <= fTime)
            {
                return this.lstRecords.Count - 1;
            }
            // Returns whichever neighbour is closer, and the later one on a tie. A record whose time
            // equals fTime is the closer one.
            for (int i = 0; i < lstRecords.Count; i++)
            {
                if (i < lstRecords.Count - 1)
                {
                    // With times 0, 2 and 4, fTime 2.9 falls between indexes 1 and 2 and gives 1
                    // (0.9 against 1.1), while 3.0 gives 2.
                    if ((fTime - lstRecords[i].AbstractTime) >= 0 && (fTime - lstRecords[i + 1].AbstractTime) < 0)
                    {
                        if (Math.Abs(fTime - lstRecords[i].AbstractTime) < Math.Abs(fTime - lstRecords[i + 1].AbstractTime))
                            return i;
                        else
                            return i + 1;
                    }

                }
                else
                {
                    return i;
                }
            }
            return nIndex;
        }

        public List<Record> Records
        {
            get
            {
                return lstRecords;
            }
            private set
            {
                lstRecords = value;
            }
        }


        public override string ToString()
        {
            // Formats as the index, a bracket and the name, for example "3)Monitor".
            return string.Format("{0}){1}", Index, this._Name);
        }

        /// <summary>
        /// Load reads these fields back in the same order.
        /// </summary>
        public void Save(System.IO.BinaryWriter oWriter)
        {
            oWriter.Write(this.Name);
            oWriter.Write(_TimeValue);
            oWriter.Write(this.Records.Count);
            for (int i = 0; i < this.Records.Count; i++)
            {
                this.Records[i].Save(oWriter);
            }
        }

        /// <summary>
        /// Replaces the record list instead of adding to it, and passes version 0 to Record.Load
        /// for every record.
        /// </summary>
        public void Load(System.IO.BinaryReader oReader)
        {
            Name = oReader.ReadString();
            _TimeValue = oReader.ReadInt32();
            int nCount = oReader.ReadInt32();
            this.lstRecords = new List<Record>();
            for (int i = 0; i < nCount; i++)
            {
                Record oRecord = new Record();
                oRecord.Load(oReader, 0);
                lstRecords.Add(oRecord);
            }
        }


    }
    /// <summary>
    /// Carries the section that was just created, for onNewSection handlers.
    /// </summary>
    public class NewSectionEventArgs : EventArgs
    {
        public Section NewSection;
        public NewSectionEventArgs(Section oSection)
        {
            this.NewSection = oSection;
        }
    }
}
