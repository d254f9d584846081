/*
 * Application settings saved to and loaded from an XML file with XmlSerializer. They cover the UI
 * language, the device list, the main window position, update checks and the built-in web server
 * options. LoadFromFile deserializes the file and then loads each device item's own configuration.
 */
using System.IO;
using System.Xml.Serialization;
using System.Drawing;

namespace garnoTra.BLL
{
    public class SysConfig
    {
        #region Public Static Constant
        public const string LanguageDefault = "";
        /// <summary>
        /// 国际中文(CHN)：zh-CN.大写简称ZHN，简称CN，代表个国家
        /// 台湾中文：ZH之后加上TW，并改为大写，写为ZH-TW(大写简称ZHT),代表国家，地区缩写
        /// 香港中文：ZH-HK。
        /// </summary>
        public const string LanguageChinese = "zh-CN";

        /// <summary>
        /// 美国英文（USA）：EN-US,英国英文（GB）：EN-GB,
        /// 新西兰英文（NNZ）：EN-NZ.
        /// </summary>
        public const string LanguageEn = "en";
        #endregion
        #region Public Member

        /// <summary>
        /// Field initializers act as defaults: XmlSerializer overwrites only the fields whose
        /// elements are present in the file.
        /// </summary>
        public string Language = string.Empty;

        /// <summary>
        /// After deserialization, LoadFromFile calls LoadConfig on each item.
        /// </summary>
        public DeviceListItemSettingCollection DeviceSets = new DeviceListItemSettingCollection();

        public Rectangle MainWindowPos;

        /// <summary>
        /// This config is read only here.
        /// Search for auto check for update item at thw start of main window for detailed info
        /// </summary>
        public bool AutocheckUpdate = true;

        public bool EnableWebServer = false;

        public int WebServerPort = 1088;

        public bool WebServerLogin = true;

        public string WebUserName = "admin";

        public string WebUserPws = string.Empty;
        #endregion

        #region Static Method
        /// <summary>
        /// Get error while user change device configuration
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public static SysConfig LoadFromFile(string sFileName)
        {
            // Errors from opening the file are not caught and reach the caller. A file that fails
            // to deserialize makes this method return null.
            XmlSerializer oSerializer = new XmlSerializer(typeof(SysConfig));
            Stream oStream = new FileStream(sFileName,
                FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);

            SysConfig oRet = null;
            try
            {
                oRet = (SysConfig)oSerializer.Deserialize(oStream);
            }
            catch
            {
            }
            finally
            {
                oStream.Close();
            }
            try
            {
                if (oRet != null)
                {
                    oRet.LoadDeviceConfig();
                }
            }
            catch
            {
                // One failing device item replaces the whole device list with an empty collection,
                // not just that item.
                oRet.DeviceSets = new DeviceListItemSettingCollection();
            }
            return oRet;
        }

        protected void LoadDeviceConfig()
        {
            foreach (DeviceListItemSetting item in DeviceSets)
            {
                item.LoadConfig();
            }
        }
        #endregion

        #region Public Instance Method
        /// <summary>
        /// FileMode.Create replaces any existing file with the serialized public fields.
        /// </summary>
        public void SavetoFile(string sFileName)
        {
            XmlSerializer oSerializer = new XmlSerializer(typeof(SysConfig));
            Stream oStream = new FileStream(sFileName,
                FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            oSerializer.Serialize(oStream, this);
            oStream.Close();
        }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object during
        /// deserialization.
        /// </summary>
        public SysConfig()
        {

        }
        #endregion
    }
}
