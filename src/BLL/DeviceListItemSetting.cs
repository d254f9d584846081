/*
 * Holds one entry of the device list. It stores the definition file name, COM port, HID info, list
 * style and per-field styles, and builds the matching DeviceConfig and Device on demand.
 * LoadConfig loads the definition, creates the device through FromConfig and keeps FieldStyles in
 * step with the device document's fields, including after each document reset.
 */
using System;
using System.Collections.Generic;
using garnoTra.Protocol;


namespace garnoTra.BLL
{
    public class DeviceListItemSetting
    {
        public string FileName = string.Empty;
        public string CommPort = "COM1";
        public int[] Fields = new int[] { 0, 1 };
        public JSHIDPort HIDInfo = new JSHIDPort();



        /// <summary>
        /// Placeholder until LoadConfig runs. LoadConfig can also replace it with null when no
        /// definition is found.
        /// </summary>
        [NonSerialized]
        DeviceConfig _Config = new DeviceConfig();

        public DeviceConfig Config
        {
            get
            {
                return _Config;
            }
        }
        /// <summary>
        /// Placeholder device from the parameterless constructor. It has no document until
        /// LoadConfig replaces it.
        /// </summary>
        [NonSerialized]
        Device _Device = new Device();


        public Device Device
        {
            get
            {
                return _Device;
            }
        }

        public DeviceListStyle Style = new DeviceListStyle();


        [System.Xml.Serialization.XmlArray]
        public List<FieldStyle> FieldStyles = new List<FieldStyle>();


        /// <summary>
        /// With FileName "A1" it tries the resource "garnoTra.Device.A1.xml" first, then
        /// "device\A1.xml" under the application startup folder. If neither loads, it returns with
        /// Config null and the device untouched.
        /// </summary>
        public void LoadConfig()
        {

            string fileResource = "garnoTra.Device." + this.FileName + ".xml";
            _Config = DeviceConfig.FromFile(fileResource);
            if (_Config == null)
            {
                _Config = DeviceConfig.FromFile(System.Windows.Forms.Application.StartupPath + "\\device\\" + FileName + ".xml");
                if (Config == null)
                    return;
            }
            // The rest of the method needs a device, so the config's port type must be HID,
            // HID_BLE or SerialPort.
            _Device = Device.FromConfig(this.Config, this);

            #region FieldStyle
            // On the first load the document's default styles are captured. Later, the saved
            // styles are put back by position, so FieldStyles must not have more entries than the
            // document has fields.
            if (FieldStyles.Count == 0)
            {
                foreach (DocField oField in this._Device.Document.Fields)
                {
                    FieldStyles.Add(oField.Style);
                }
            }
            else
            {
                for (int i = 0; i < FieldStyles.Count; i++)
                {
                    _Device.Document.Fields[i].Style = FieldStyles[i];
                }

            }
            #endregion
            // A replaced document starts with default styles, so the saved ones are reapplied
            // after every reset.
            _Device.onDocumentReset += new EventHandler(_Device_onDocumentReset);
        }

        void _Device_onDocumentReset(object sender, EventArgs e)
        {
            for (int i = 0; i < FieldStyles.Count; i++)
            {
                _Device.Document.Fields[i].Style = FieldStyles[i];
            }

        }

        public string PortName
        {
            get
            {
                // A serial port device reports its COM port. Every other port type reports "HID
                // S/N:" followed by the HID serial number.
                if (Config.PortType == PortTypes.SerialPort)
                {
                    return this.CommPort;
                }
                else
                {
                    return string.Format("HID S/N:{0}", this.HIDInfo.SerialNumber);
                }
            }
        }



    }
}
