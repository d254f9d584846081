/*
 * Holds how a field is drawn (whether it is shown, its color and its line thickness) and stores it
 * either in a binary stream or as XML through IXmlSerializable. The binary layout is IsShow, then
 * the color as an ARGB Int32, then Thick. The XML layout puts Thick before Color.
 */
using System.Xml;
using System.Drawing;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace garnoTra.BLL
{
    /// <summary>
    /// FieldStyle 的摘要说明。
    /// </summary>
    public class FieldStyle : IXmlSerializable
    {
        private bool m_IsShow = true;
        private Color m_Color = Color.Red;
        private int m_nThick = 1;

        public bool IsShow
        {
            get
            {
                return m_IsShow;
            }
            set
            {
                m_IsShow = value;
            }
        }

        public Color Color
        {
            get
            {
                return m_Color;
            }
            set
            {
                m_Color = value;
            }
        }

        public int Thick
        {
            get
            {
                return m_nThick;
            }
            set
            {
                m_nThick = value;
            }
        }

        public void Save(BinaryWriter oWriter)
        {
            oWriter.Write(m_IsShow);
           
            // Stores the color as one Int32 so Load can rebuild it with Color.FromArgb; a named
            // color comes back as a plain ARGB color.
            oWriter.Write(m_Color.ToArgb());
            oWriter.Write(m_nThick);
            
        }

        public void Load(BinaryReader oReader, int nVersion)
        {
         
            m_IsShow= oReader.ReadBoolean();
            m_Color=Color.FromArgb(oReader.ReadInt32());
            m_nThick = oReader.ReadInt32();

        }

        #region IXmlSerializable 成员

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Elements are read by position, not by name, so they must arrive in the order WriteXml
        /// writes them: IsShow, Thick, Color. A missing or reordered element throws or fills the
        /// wrong member.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // The reader stands on the wrapper element's start tag; this steps inside it.
            reader.ReadStartElement();
            m_IsShow=bool.Parse(reader.ReadElementString());
            m_nThick = int.Parse(reader.ReadElementString());
           m_Color=Color.FromArgb(int.Parse(reader.ReadElementString()));
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteElementString("IsShow",m_IsShow.ToString());  
            writer.WriteElementString("Thick",Thick.ToString());
            writer.WriteElementString("Color",Color.ToArgb().ToString());
        }
        #endregion
    }
}
