/*
 * Writes a ListView to an Excel file through the SmartExcel library. It sets margins and one width
 * for every column, writes the headers locked on row 1, then writes each item's subitems on the
 * rows below, all as right-aligned strings. The file is closed in finally even when a write
 * throws.
 */
using System.Windows.Forms;

namespace garnoTra.BLL
{
    /// <summary>
    /// 把listview的内容导出到excel，也只能用excel插件的方式导出。
    /// </summary>
    public class ListViewToExcel
    {
        public static bool ExportToExcel(ListView oListView, string sFileName)
        {
            SmartExcel.cExcelFile caExcel = new SmartExcel.cExcelFile();
            caExcel.CreateFile(sFileName);
            try
            {
                caExcel.PrintGridLines = false;

                SmartExcel.cExcelFile.MarginTypes ileftmargin = SmartExcel.cExcelFile.MarginTypes.xlLeftMargin;
                SmartExcel.cExcelFile.MarginTypes itopmargin = SmartExcel.cExcelFile.MarginTypes.xlTopMargin;
                SmartExcel.cExcelFile.MarginTypes irightmargin = SmartExcel.cExcelFile.MarginTypes.xlRightMargin;
                SmartExcel.cExcelFile.MarginTypes ibotmargin = SmartExcel.cExcelFile.MarginTypes.xlBottomMargin;
                double dblMargin = 1.5;//设置页边距
                caExcel.SetMargin(ref ileftmargin, ref dblMargin);
                caExcel.SetMargin(ref itopmargin, ref dblMargin);
                caExcel.SetMargin(ref irightmargin, ref dblMargin);
                caExcel.SetMargin(ref ibotmargin, ref dblMargin);

                byte bytFirstCol = 1;
                // Sets the width for exactly as many columns as the list has; the count is cast to
                // a byte.
                byte bytLastCol = (byte)oListView.Columns.Count;
                short sWidth = 800;//设置宽度
                caExcel.SetColumnWidth(ref bytFirstCol, ref bytLastCol, ref sWidth);
                //把列头写到excel
                SetExcelColumns(oListView, caExcel);

                // Item i goes to row i + 2 because row 1 holds the headers, so item 0 lands on row
                // 2. Subitem 0 is written first, then subitems 1 onward go to columns 2 and up, so
                // subitem j always ends up in column j + 1.
                for (int i = 0; i < oListView.Items.Count; i++)
                {
                    WriteValue(caExcel,
                        SmartExcel.cExcelFile.ValueTypes.xlString,
                        SmartExcel.cExcelFile.CellFont.xlPlain,
                        SmartExcel.cExcelFile.CellAlignment.xlRight,
                        SmartExcel.cExcelFile.CellHiddenLocked.None,
                        i + 2, 1,//+2，2是表示从第二行写excel，一般第一行都写表头。
                        oListView.Items[i].SubItems[0].Text, 0);
                    for (int j = 1; j < oListView.Columns.Count; j++)
                        WriteValue(caExcel,
                             SmartExcel.cExcelFile.ValueTypes.xlString,
                             SmartExcel.cExcelFile.CellFont.xlPlain,
                             SmartExcel.cExcelFile.CellAlignment.xlRight,
                             SmartExcel.cExcelFile.CellHiddenLocked.None,
                             i + 2, j+1,
                             oListView.Items[i].SubItems[j].Text, 0);
                }
            }
            finally
            {
                caExcel.CloseFile();
            }

            // Any failed write throws before this point, so a returned value is always true.
            return true;
        }


        /// <summary>
        /// Copies its arguments into parameters so the library, which takes each one by ref, can be
        /// given constants and expressions.
        /// </summary>
        static private void WriteValue(SmartExcel.cExcelFile oFile, SmartExcel.cExcelFile.ValueTypes eValueType,
            SmartExcel.cExcelFile.CellFont eFont, SmartExcel.cExcelFile.CellAlignment eAlign,
            SmartExcel.cExcelFile.CellHiddenLocked eLocked, int nRow, int nCol, object oValue, int CellFormat)
        {
            oFile.WriteValue(ref eValueType, ref eFont, ref eAlign, ref eLocked, ref nRow,
                ref nCol, ref oValue, ref CellFormat);
        }
        /// <summary>
        /// Writes each header text to row 1, from column 1 upward, marked Locked, unlike the data
        /// cells.
        /// </summary>
        static private void SetExcelColumns(ListView oListView, SmartExcel.cExcelFile oExcel)
        {
            int nCol = 1;
            foreach (ColumnHeader oCol in oListView.Columns)
            {
                WriteValue(oExcel, SmartExcel.cExcelFile.ValueTypes.xlString,
                    SmartExcel.cExcelFile.CellFont.xlPlain,
                    SmartExcel.cExcelFile.CellAlignment.xlRight,
                    SmartExcel.cExcelFile.CellHiddenLocked.Locked, 1, nCol,
                    oCol.Text, 0);
                nCol++;
            }
        }
    }
}
