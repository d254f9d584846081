/*
 * Keeps one numbered channel of a device document as a list of sections, with records going into
 * whichever section is current. AppendRecord opens a section through AppendSection when none is
 * current, so the first record after construction or Reset starts a new one. AppendSection makes
 * the given section current, numbers it by its list position, attaches the document and raises
 * onNewSection. Save writes the channel number, the section count and then each section, and Load
 * reads them back in that same order. Reset empties every section's records and the list, and
 * clears the current section.
 */
using System;
using System.Collections.Generic;
using System.IO;



namespace garnoTra.BLL
{
    public class Channel
    {
        /// <summary>
        /// Load overwrites this with the value read from the stream.
        /// </summary>
        public int ChannelNo;
        
        private Device m_Device;
        public Device Device
        {
            get { return m_Device; }
        }


        private DeviceDocument m_Document;

        public DeviceDocument Document
        {
            get { return m_Document; }
            set { m_Document = value; }
        }
        #region  初始

        /// <summary>
        /// Holds the last record passed to AppendRecord. Before any record arrives it is an empty
        /// Record.
        /// </summary>
        public Record CurrentRecord = new Record();
        /// <summary>
        /// Null means no section is open, so the next AppendRecord creates one.
        /// </summary>
        public Section _CurrentSection = null;
        List<Section> lstSections = new List<Section>();

        public event NewSectionEventHandler onNewSection;
        /// <summary>
        /// The device is taken from the document, so oDoc must not be null.
        /// </summary>
        public Channel(DeviceDocument oDoc, int nChannelNo)
        {
            m_Device = oDoc.Device;
            ChannelNo = nChannelNo;
            m_Document = oDoc;
        
        }


        #endregion

        #region 方法
        public void AppendRecord(Record oRecord)
        {
            CurrentRecord = oRecord;
            // AppendSection sets _CurrentSection, so the call below always has a section to append
            // to.
            if (_CurrentSection == null)
            {
                //创建新的Section
                AppendSection(new Section(m_Device, this));
            }
            _CurrentSection.AppendRecord(oRecord);
            // Any appended record marks the owning document as changed.
            Document.SetChangedFlag(true);

        }

        public Section AppendSection(Section oSection)
        {
            _CurrentSection	= oSection;
            lstSections.Add( oSection);
            // The index is the list position, so the third section added gets 2.
            oSection.Index	= lstSections.Count - 1;
            oSection.Document = Document;
            if (onNewSection != null)
            {
                onNewSection(this, new NewSectionEventArgs(oSection));
            }
            return oSection;
        }

        public List<Section> Sections
        {
            get { return lstSections; }
        }
        
        
        
        public override string ToString()
        {
            return "Channel" + ChannelNo.ToString();
        }

        /// <summary>
        /// 读取Channel数据
        /// </summary>
        /// <param name="oReader"></param>
        /// <param name="nVersion"></param>
        public void Load(BinaryReader oReader, int nVersion)
        {
            // Load builds a new list and does not change _CurrentSection. Loaded sections get
            // neither the document nor an onNewSection event.
            lstSections = new List<Section>();
            ChannelNo = oReader.ReadInt32();
            int nCount = oReader.ReadInt32();
            for (int i = 0; i < nCount; i++)
            {
               Section oSection=new Section(this);
               oSection.Load(oReader);
               oSection.Index = i;
               lstSections.Add(oSection);
            }
        }
        /// <summary>
        /// 保存Channel数据
        /// </summary>
        /// <param name="oWriter"></param>
        public void Save(BinaryWriter oWriter)
        {
            oWriter.Write(ChannelNo);
            // The count goes before the sections so Load knows how many to read.
            oWriter.Write(this.Sections.Count);
            for (int i = 0; i < Sections.Count; i++)
            {
                Sections[i].Save(oWriter);
            }
        }
        #endregion

        public void Reset()
        {
            foreach (Section cur in Sections)
            {
                // Each section's records are cleared before the list itself is emptied.
                cur.Records.Clear();
            }
            Sections.Clear();
            _CurrentSection = null;
        }
    }

    
}
