using System;
using System.Globalization;
using System.IO;
using garnoTra.Protocol;
using System.Data;

namespace garnoTra.BLL
{
    #region Types
    /// <summary>
    /// All the elements(e.g. Current, Voltage, Capiacity) with physical meanings collected during one transfer 
    /// thourgh communication invorlking from upper pc to underlying devices .
    /// Normally transfer record is soley production by HID PAK recived from the charger or other HID devices.
    /// </summary>
    public class Record
    {
        // Status value from device transfer protocol, indicate device state before trasfersting this record, see JSHidRecvPack for detail
        public int Status;

        // Time Stamp value from device tranfer protocol, 
        public Int64 TimeStmp;

        // Timing time to caculate interval and abstract time, Not serilize
        public DateTime m_dt;

        // Originated Channel ID which produced this record
        public int ChannelID;

        // Channel ID which the sectoin in page.
        public int SectionID;

        // Records received from device transfer protocol, generally there are a serial of Records saved in record set(section)
        // Sample oPak[] = {10, 20, 30}, 
        // Record.Values[0] = 10, Record.Values[1] = 20, Reocrd.Values[2] = 30
        public float[] m_values;

        // not Always used
        public string m_Data = string.Empty;

        // HID pack; Default Value
        public int TimeValue;

        /// <summary>
        /// Assigned through the Section property; the constructors never set it.
        /// </summary>
        Section m_Section;

        private bool _IsUseTimeStamp;

        private bool _IsUseInterval;

        public Record()
        {

        }
        /// <summary>
        /// Builds a record from a received pack: device fields are scaled first, then derived
        /// fields are computed from those values.
        /// </summary>
        public Record(JSHidRecvPack oPak, DeviceFieldConfiguration oFieldConfig)
        {
            m_Data = "1";
            m_values = new float[oFieldConfig.m_Fileds.Count];

            // The running sums live on the shared field configuration and are created on first
            // use, so "+" fields accumulate across every record built from it.
            if (oFieldConfig.m_values_sum == null)
            {
                oFieldConfig.m_values_sum = new float[oFieldConfig.m_Fileds.Count];
            }

            ChannelID = oPak.Channel;
            m_dt = DateTime.Now;
            Status = oPak.Status;
            TimeStmp = oPak.TimeStamp;
            TimeValue = oPak.TimeValue;

            for (int i = 0; i < oFieldConfig.m_Fileds.Count; i++)
            {
                if (oFieldConfig.m_Fileds[i].FromDevice)
                    m_values[i] = oPak.Data[i] * oFieldConfig.m_Fileds[i].Factor;
            }

            // caculate derived data
            for (int i = 0; i < oFieldConfig.m_Fileds.Count; i++)
            {
                // Caculate Derivied fields
                if (oFieldConfig.m_Fileds[i].FromDevice == false)
                {
                    string sComputeField = oFieldConfig.m_Fileds[i].Formula;

                    // A formula starting with "+" is a running total: each record adds its
                    // computed value to the stored sum, e.g. 2, 3, 4 give 2, 5, 9.
                    if (!sComputeField.StartsWith("+"))
                    {
                        m_values[i] = oFieldConfig.m_Fileds[i].Factor * CalculateFields(m_values, sComputeField);
                    }
                    else
                    {
                        sComputeField = sComputeField.Substring(1);
                        float v = oFieldConfig.m_Fileds[i].Factor * CalculateFields(m_values, sComputeField);
                        oFieldConfig.m_values_sum[i] += v;
                        m_values[i] = oFieldConfig.m_values_sum[i];
                    }
                }

            }

        }

        /// <summary>
        /// Each "[n]" in the formula is replaced with values[n] in invariant form, so a decimal
        /// comma never enters the expression that DataTable.Compute evaluates.
        /// </summary>
        private float CalculateFields(float[] values, string sFormula)
        {
            DataTable oTable = new DataTable();
            for (int i = 0; i < values.Length; i++)
            {
                sFormula = sFormula.Replace("[" + i.ToString() + "]", values[i].ToString(CultureInfo.InvariantCulture));
                // Stops early once no bracket remains, so short formulas do not scan every index.
                if (sFormula.IndexOf('[') == -1)
                {
                    // Already was replay complete
                    break;
                }
            }

            return Convert.ToSingle(oTable.Compute(sFormula, string.Empty));
        }

        float _AbsTime;
        public float AbstractTime
        {
            get
            {
                return _AbsTime;
            }
            set
            {
                _AbsTime = value;
            }
        }

        public Section Section
        {
            get
            {
                return m_Section;
            }
            set
            {
                m_Section = value;
            }
        }

        public void Load(BinaryReader oReader, int nVersion)
        {
            Status = oReader.ReadInt32();
            ChannelID = oReader.ReadInt32();
            SectionID = oReader.ReadInt32();
            TimeStmp = oReader.ReadInt64();
            _AbsTime = oReader.ReadSingle();
            int nCount = oReader.ReadInt32();
            Stream oBase = oReader.BaseStream;
            // Rejects a count larger than the floats left in a seekable stream before allocating,
            // so a corrupt count cannot ask for a huge array.
            if (nCount > 0 && oBase.CanSeek && nCount > (oBase.Length - oBase.Position) / sizeof(float))
            {
                throw new EndOfStreamException();
            }
            m_values = new float[nCount];
            for (int i = 0; i < nCount; i++)
            {
                m_values[i] = oReader.ReadSingle();
            }
        }

        /// <summary>
        /// Writes fields in the same order Load reads them; the two must change together.
        /// </summary>
        public void Save(BinaryWriter oWriter)
        {
            oWriter.Write(Status);
            oWriter.Write(ChannelID);
            oWriter.Write(SectionID);
            oWriter.Write(TimeStmp);
            oWriter.Write(_AbsTime);
            oWriter.Write(m_values.Length);
            for (int i = 0; i < m_values.Length; i++)
            {
                oWriter.Write(m_values[i]);
            }
        }
        #endregion
    }
}
