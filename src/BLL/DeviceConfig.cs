/*
 * Describes one device model: its name and picture, port and serial settings, record layout
 * positions, fields and status codes. FromFile reads it as XML, first from an embedded resource
 * and then from disk, and then indexes the fields and builds FieldConfiguration. SaveToFile writes
 * the same XML. Load and Save are a separate binary form, used inside document files. That form
 * covers only the identity, port settings, channel count, fields and status codes, so the layout
 * positions and Description keep their defaults after Load.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.ComponentModel;
using garnoTra.Protocol;



namespace garnoTra.BLL 
{
    public class DeviceConfig
    {

        public string Name = "Name Not Set";

        public string PicPath = "no.jpg";

        public string Description = string.Empty;

        public string FirmWarePath = string.Empty;




        public PortTypes PortType;
        public int HIDProductID;

        /// <summary>
        /// The HID packet size, 64 unless the config sets another value.
        /// </summary>
        public int HIDPakSize = 64;
        /// <summary>
        /// Timer value
        /// </summary>
        public int TimeValue = 2000;

        public long BaudRate = 9600;



        public int DataBit = 8;



        public int StopBit = 1;



        public int Parity;



        /// <summary>
        /// Gives the number of Channel objects a device document creates, numbered from 1.
        /// </summary>
        public int ChannelCount = 1;



        public int ChannelPos;



        public int ChannelLength;



        public int TimeStampPos;



        public int TimeStampLength;



        public int IntervalPos;



        public int IntervalLength;



        public int LogStatePos;



        public int LogStateLength;



        public int BatTypePos;



        public int BatTypeLength;



        public int CycleCountPos;



        public int CycleCountLength;



        public FieldCollection Fields = new FieldCollection();



        /// <summary>
        /// AppendRecord in Device names each section by matching a record's Status against these
        /// entries' Value.
        /// </summary>
        public DeviceStatusCollection StatusCodes = new DeviceStatusCollection();



        [NonSerialized]
        public DeviceFieldConfiguration FieldConfiguration = new DeviceFieldConfiguration();



        /// <summary>
        /// sFileName is tried first as a manifest resource name and then as a disk path. For
        /// example, LoadConfig first passes "garnoTra.Device.&lt;name&gt;.xml". The method returns
        /// null when neither exists or when deserialising throws, because that exception is
        /// swallowed. The stream is closed either way.
        /// </summary>
        public static DeviceConfig FromFile(string sFileName)
        {
            Stream reader = Assembly.GetExecutingAssembly().GetManifestResourceStream(sFileName);
            if (reader == null)
            {
                if (System.IO.File.Exists(sFileName) == false)
                    return null;
                reader = new System.IO.FileStream(sFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (reader == null)
                    return null;
            }
            XmlSerializer xSer = new XmlSerializer(typeof(DeviceConfig));
            DeviceConfig oVal = null;
            try
            {
                oVal = (DeviceConfig)xSer.Deserialize(reader);
            }
            catch
            {
            }
            finally
            {
                reader.Close();
                reader.Dispose();
            }
            // Only a config that deserialised gets field indexes and a lookup table.
            if (oVal != null)
                oVal.InitialFieldConfiguration();
            return oVal;

        }



        /// <summary>
        /// Each field's Index becomes its position in Fields, so the third field gets 2. The name
        /// and position lookups are then built from the same list.
        /// </summary>
        protected void InitialFieldConfiguration()
        {
            //set index
            for (int i = 0; i < this.Fields.Count; i++)
            {
                Fields[i].Index = i;
            }

            FieldConfiguration = new DeviceFieldConfiguration(this.Fields);
        }



        /// <summary>
        /// FileMode.Create truncates any existing file. The stream is closed even if serialising
        /// throws.
        /// </summary>
        public void SaveToFile(string sFileName)
        {
            XmlSerializer xSer = new XmlSerializer(typeof(DeviceConfig));
            Stream writer = new System.IO.FileStream(sFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            try
            {
                xSer.Serialize(writer, this);
            }
            finally
            {
                writer.Close();
            }
        }



        /// <summary>
        /// 从二进制文件中载入配置
        /// </summary>
        /// <param name="oReader">文件Reader</param>
        /// <param name="nVersion">文件版本</param>
        public void Load(BinaryReader oReader, int nVersion)
        {
            // Reads in exactly the order Save writes. Fields are appended to the existing
            // collection, not replaced, so this is meant for a fresh config. nVersion is passed on
            // to the field and status-code loaders. FieldConfiguration is not rebuilt here and
            // keeps whatever it held before.
            this.Name = oReader.ReadString();
            this.PicPath = oReader.ReadString();
            this.FirmWarePath = oReader.ReadString();
            this.PortType = (PortTypes)oReader.ReadInt32();
            this.HIDProductID = oReader.ReadInt32();
            this.HIDPakSize = oReader.ReadInt32();
            this.TimeValue = oReader.ReadInt32();
            this.BaudRate = oReader.ReadInt64();
            this.DataBit = oReader.ReadInt32();
            this.StopBit = oReader.ReadInt32();
            this.Parity = oReader.ReadInt32();
            this.ChannelCount = oReader.ReadInt32();
            int nCount = oReader.ReadInt32();
            for (int i = 0; i < nCount; i++)
            {
                Field oField = new Field();
                oField.Load(oReader, nVersion);
                this.Fields.Add(oField);
            }
            this.StatusCodes.Load(oReader, nVersion);
        }

        /// <summary>
        /// Must stay in step with Load field for field. A count is written before the fields so
        /// Load knows how many to read.
        /// </summary>
        public void Save(BinaryWriter oWriter)
        {
            oWriter.Write(this.Name);
            oWriter.Write(this.PicPath);
            oWriter.Write(this.FirmWarePath);
            oWriter.Write((int)this.PortType);
            oWriter.Write(this.HIDProductID);
            oWriter.Write(this.HIDPakSize);
            oWriter.Write(this.TimeValue);
            oWriter.Write(this.BaudRate);
            oWriter.Write(this.DataBit);
            oWriter.Write(this.StopBit);
            oWriter.Write(this.Parity);
            oWriter.Write(this.ChannelCount);
            oWriter.Write(this.Fields.Count);
            for (int i = 0; i < this.Fields.Count; i++)
            {
                Fields[i].Save(oWriter);
            }
            this.StatusCodes.Save(oWriter);
        }
    }

}
