/*
 * Reads string, integer and float values from an INI file through the Windows
 * GetPrivateProfileString call, and names the sections and keys that the device files use. Each
 * read passes an empty default, so a missing key reads as an empty string, or as 0 for the number
 * readers.
 */
using System.Globalization;
using System.Text;
using System.Runtime.InteropServices;


namespace garnoTra.BLL
{
    class IniFile
    {
        public const string SectionDevice = "Device";
        public const string SectionComm = "Comm";
        public const string SectionField = "Fileds";

        //device section 
        public const string KeyChannelCount = "Channels";
        public const string KeyDeviceName = "Name";
        public const string KeyDevicePic = "Pic";
        public const string KeyDeviceID = "Device_ID";
        //Comm Section 
        public const string KeyBaudRate = "BaudRate";
        public const string KeyDataBit = "DataBit";
        public const string KeyStopBit = "StopBit";
        public const string KeyParity = "Parity";
        //Field section ,'{0}' key should looks like 'U1' or 'I2'
        public const string KeyFieldName = "FieldName";
        public const string KeyFieldUnit = "Unit";
        public const string KeyFieldSymbol = "Symbol";
        public const string KeyFieldFactor = "Factor";
        public const string KeyFieldOffsetSumm = "OffsetSumm";
        public const string KeyFieldOffsetValue = "OffsetValue";

        /// <summary>
        /// Path of the file that every read uses, fixed at construction.
        /// </summary>
        string inipath;
        [DllImport("kernel32")]
        public static extern long WritePrivateProfileString(string section, string key,
              string val, string filePath);
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section, string key,
             string def, StringBuilder retVal, int size, string filePath);

        /// <summary> 
        /// 构造函数 
        /// </summary> 
        /// <param name="sFile">文件路径</param> 
        public IniFile(string sFile)
        {
            inipath = sFile;
        }

        public string ReadString(string sSection, string sKey)
        {
            // Uses a 100-character buffer, so longer values come back cut to 99 characters,
            // because the call keeps room for its terminating null.
            StringBuilder temp = new StringBuilder(100);
            GetPrivateProfileString(sSection, sKey, "", temp,
                100, inipath);
            return temp.ToString();
        }

        public int ReadInt(string sSection, string sKey)
        {
            StringBuilder temp = new StringBuilder(100);
            int i = GetPrivateProfileString(sSection, sKey, "", temp,
                100, inipath);

            // The call returns how many characters it copied, so 0 means the value is missing or
            // empty. Other text is parsed with the current culture, and non-numeric text throws
            // FormatException.
            if (i > 0)
                return int.Parse(temp.ToString());
            else return 0;
        }

        /// <summary>
        /// For example, "1.5" gives 1.5 even where the culture uses a comma, and an empty or
        /// missing value gives 0.
        /// </summary>
        public float ReadFloat(string sSection, string sKey)
        {
            StringBuilder temp = new StringBuilder(100);
            int i = GetPrivateProfileString(sSection, sKey, "", temp,
                100, inipath);
            // The files hold a point as the decimal separator, whatever the machine's culture.
            if (i > 0)
                return float.Parse(temp.ToString(), CultureInfo.InvariantCulture);
            else return 0;
        }

    }
}
