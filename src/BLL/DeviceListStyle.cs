/*
 * Display options for the device list: two columns, Arial at size 16, plus style, border and
 * shadow settings.
 */
using System.Drawing;



namespace garnoTra.BLL 
{
    public class DeviceListStyle
    {

        public int ColumnCount = 2;



        public string FontFace = "Arial";



        public float FonstSize = 16.0f;



        public FontStyle FontStyle;



        public bool IsShowBorder;



        public bool IsShowShadow;
    }
}
