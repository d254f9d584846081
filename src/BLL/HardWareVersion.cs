/*
 * Describes published hardware versions (a product name, the latest version and a change log) as a
 * document that XmlSerializer reads from a URL and writes to a file. FromUrl returns null on any
 * failure and reports which kind of failure through its reason out parameter.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using garnoTra.Properties;

namespace garnoTra.BLL
{
	/// <summary>
    /// The main HardWareVersion file.
	/// </summary>
	public class HardWareVersionFile
	{
        public string ProductName = "celllog";

		public HardWareVersion LatestVersion = new HardWareVersion();

		public System.Collections.Generic.List<HardWareVersion> ChangeLogs = new System.Collections.Generic.List<HardWareVersion>();


		/// <summary>
		/// Always returns null, so no local file is loaded.
		/// </summary>
		public static HardWareVersionFile FromFile()
		{
            return null;
		}

		/// <summary>
		/// 读网络数据
		/// </summary>
        public static HardWareVersionFile FromUrl(string sUrl, out HardwareReason reason)
		{
			reason = HardwareReason.Success;

            Uri oUrl = null;
            // Only absolute URIs are accepted; a relative or malformed one shows a message box and
            // returns null with reason Url.
            if (!Uri.TryCreate(sUrl, UriKind.Absolute, out oUrl))
            {
                reason = HardwareReason.Url;
                MessageBox.Show(Resources.FMInvalidUrl);
                return null;
            }
            HardWareVersionFile oRes = null;
            Stream stream = null;

            WebClient oWeb = new WebClient();
            // With no proxy set, the request goes straight to the server instead of through the
            // system's configured proxy.
            oWeb.Proxy = null;

            try
            {
                stream = oWeb.OpenRead(oUrl);
                XmlSerializer oXmlSerializer = new XmlSerializer(typeof(HardWareVersionFile));
                XmlReaderSettings oSettings = new XmlReaderSettings();
                // DTDs are refused and no resolver is set, so the parser does not fetch external
                // entities or files.
                oSettings.DtdProcessing = DtdProcessing.Prohibit;
                oSettings.XmlResolver = null;
                XmlReader oReader = XmlReader.Create(stream, oSettings);
                oRes = (HardWareVersionFile)oXmlSerializer.Deserialize(oReader);
            }
            catch (WebException)
            {
                reason = HardwareReason.Network;

            }
            catch (IOException)
            {
                reason = HardwareReason.Network;
            }
            catch
            {
                // Anything else, including XML that does not match the class layout, reports
                // Other, and the result stays null.
                reason = HardwareReason.Other;
            }
            finally
            {
                // Closes the stream whether or not the read and the XML succeeded.
                if (stream != null)
                    stream.Close();
                oWeb.Dispose();
            }
            return oRes;
		}

        public void SaveToFile(string sFileName)
        {
            XmlSerializer s = new XmlSerializer(typeof(HardWareVersionFile));

            // FileMode.Create replaces any existing file of that name.
            Stream stream = new FileStream(sFileName, FileMode.Create, FileAccess.Write,
                FileShare.ReadWrite);
            s.Serialize(stream, this);
            stream.Close();
        }

	}

	/// <summary>
	/// Version info for a file.
	/// </summary>
	public class HardWareVersion
	{
		public string Version = string.Empty;
		public string Date = "2012-02-03";
		public string FilePath=string.Empty;
        public string ChangeLog = string.Empty;
        public string VersionRelease=string.Empty;
       
	}
}
