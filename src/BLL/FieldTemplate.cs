/*
 * Hands out default FieldStyle objects whose color is picked by index from a fixed table of 36
 * colors, which is filled on the first request. Each style is shown and keeps FieldStyle's default
 * thickness.
 */
using System.Collections.Generic;

namespace garnoTra.BLL
{
    class FieldTemplate
    {
        /// <summary>
        /// Shared by all callers and filled once. After the first 23 entries the list cycles
        /// through Blue, Red and Green.
        /// </summary>
        static List<System.Drawing.Color> m_ColorTable = new List<System.Drawing.Color>();

        /// <summary>
        /// nIndex must be 0 to 35; a negative or larger index throws ArgumentOutOfRangeException
        /// from the list. For example, index 2 gives Blue and index 23 gives Blue again. The check
        /// on Count makes the table fill only on the first call.
        /// </summary>
        public static FieldStyle GetDefaultStyle(int nIndex)
        {
            if (m_ColorTable.Count == 0)
                InitDefaultStyles();
            FieldStyle oStyle=new FieldStyle();
            oStyle.IsShow = true;
            oStyle.Color = m_ColorTable[nIndex];
            return oStyle;
        }

        /// <summary>
        /// Order matters here. A field's index maps straight to a position in this list, so
        /// inserting or removing a color shifts every later field's default color.
        /// </summary>
        static private void InitDefaultStyles()
        {
            m_ColorTable.Add(System.Drawing.Color.Red);
            m_ColorTable.Add(System.Drawing.Color.Green);
            m_ColorTable.Add(System.Drawing.Color.Blue);
            m_ColorTable.Add(System.Drawing.Color.Black);
            m_ColorTable.Add(System.Drawing.Color.DarkGreen);
            m_ColorTable.Add(System.Drawing.Color.Pink);
            m_ColorTable.Add(System.Drawing.Color.Maroon);
            m_ColorTable.Add(System.Drawing.Color.Chocolate);
            m_ColorTable.Add(System.Drawing.Color.DarkGoldenrod);
            m_ColorTable.Add(System.Drawing.Color.Orange);
            m_ColorTable.Add(System.Drawing.Color.DarkRed);
            m_ColorTable.Add(System.Drawing.Color.DeepSkyBlue);
            m_ColorTable.Add(System.Drawing.Color.Purple);
            m_ColorTable.Add(System.Drawing.Color.SaddleBrown);
            m_ColorTable.Add(System.Drawing.Color.GreenYellow);
            m_ColorTable.Add(System.Drawing.Color.Indigo);
            m_ColorTable.Add(System.Drawing.Color.Tomato);
            m_ColorTable.Add(System.Drawing.Color.SlateGray);
            m_ColorTable.Add(System.Drawing.Color.DarkSlateGray);
            m_ColorTable.Add(System.Drawing.Color.DarkSeaGreen);
            m_ColorTable.Add(System.Drawing.Color.Cyan);
            m_ColorTable.Add(System.Drawing.Color.Magenta);
            m_ColorTable.Add(System.Drawing.Color.MediumSpringGreen);
            m_ColorTable.Add(System.Drawing.Color.Blue);
            m_ColorTable.Add(System.Drawing.Color.Red);
            m_ColorTable.Add(System.Drawing.Color.Green);
            m_ColorTable.Add(System.Drawing.Color.Blue);
            m_ColorTable.Add(System.Drawing.Color.Red);
            m_ColorTable.Add(System.Drawing.Color.Green);
            m_ColorTable.Add(System.Drawing.Color.Blue);
            m_ColorTable.Add(System.Drawing.Color.Red);
            m_ColorTable.Add(System.Drawing.Color.Green);
            m_ColorTable.Add(System.Drawing.Color.Blue);
            m_ColorTable.Add(System.Drawing.Color.Red);
            m_ColorTable.Add(System.Drawing.Color.Green);
            m_ColorTable.Add(System.Drawing.Color.Blue);
        }

    }
}
