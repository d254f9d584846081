/*
 * Indexes a field list three ways: by name in a hashtable, by position in m_Fileds, and split by
 * FromDevice into m_FieldsDevice and m_FieldsCal for the other fields. The parameterless
 * constructor leaves every collection null, so both indexers fail until an instance is built from
 * fields.
 */
using System.Collections;



namespace garnoTra.BLL
{
    /// <summary>
    /// 设备字段配置
    /// </summary>
    public class DeviceFieldConfiguration
    {
        Hashtable m_hashFields;

        public FieldCollection m_FieldsDevice;

        public FieldCollection m_FieldsCal;

        public FieldCollection m_Fileds;
        public DeviceFieldConfiguration()
        {
        }



        public DeviceFieldConfiguration(FieldCollection fields)
        {
            m_hashFields = new Hashtable();
            m_FieldsDevice = new FieldCollection();
            m_FieldsCal = new FieldCollection();
            m_Fileds = new FieldCollection();
            foreach (Field oField in fields)
            {
                // Hashtable.Add throws ArgumentException on a repeated name, so field names must
                // be unique.
                m_hashFields.Add(oField.Name, oField);
                m_Fileds.Add(oField);
                if (oField.FromDevice)
                {
                    m_FieldsDevice.Add(oField);
                }
                else
                {
                    m_FieldsCal.Add(oField);
                }
            }
        }
        public float[] m_values_sum;
        /// <summary>
        /// Returns null for an unknown name, because a Hashtable lookup of a missing key gives
        /// null.
        /// </summary>
        public Field this[string sFieldName]
        {
            get
            {
                return (Field)m_hashFields[sFieldName];
            }
        }



        public Field this[int nIndex]
        {
            get
            {
                return m_Fileds[nIndex];
            }
        }





    }
}
