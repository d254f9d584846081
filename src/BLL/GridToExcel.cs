/*
 * Writes a DataGridView to an Excel file through the SmartExcel library. It sets page margins and
 * column widths first, then writes the column headers on row 1, then each grid row from row 2
 * down, every cell as a string. The file is created before the try block and closed in finally, so
 * a failed write still closes it.
 */
using System;
using System.Windows.Forms;
using SmartExcel;


namespace garnoTra.BLL
{
    class GridToExcel
    {
        public static bool ExportToExcel(DataGridView oGrid, string sFile)
        {
            SmartExcel.cExcelFile caExcel = new SmartExcel.cExcelFile();
            caExcel.CreateFile(sFile);
            try
            {
                caExcel.PrintGridLines = true;

                SmartExcel.cExcelFile.MarginTypes ileftmargin = SmartExcel.cExcelFile.MarginTypes.xlLeftMargin;
                SmartExcel.cExcelFile.MarginTypes itopmargin = SmartExcel.cExcelFile.MarginTypes.xlTopMargin;
                SmartExcel.cExcelFile.MarginTypes irightmargin = SmartExcel.cExcelFile.MarginTypes.xlRightMargin;
                SmartExcel.cExcelFile.MarginTypes ibotmargin = SmartExcel.cExcelFile.MarginTypes.xlBottomMargin;
                double dblMargin = 1.5;
                caExcel.SetMargin(ref ileftmargin, ref dblMargin);
                caExcel.SetMargin(ref itopmargin, ref dblMargin);
                caExcel.SetMargin(ref irightmargin, ref dblMargin);
                caExcel.SetMargin(ref ibotmargin, ref dblMargin);

                byte bytFirstCol = 1;
                // Only columns 1 to 12 get this width; later columns keep whatever width the
                // library gives them.
                byte bytLastCol = 12;     //假设该excel文件最大的列数不大于12列。
                short sWidth = 400;
                caExcel.SetColumnWidth(ref bytFirstCol, ref bytLastCol, ref sWidth);

                SetExcelColumns(oGrid, caExcel);
                // Row 1 holds the headers, so data starts at row 2; a grid with three rows fills
                // rows 2, 3 and 4.
                int nRow = 2;
                foreach (DataGridViewRow oRow in oGrid.Rows)
                {
                    int nCol = 1;
                    foreach (DataGridViewCell oCell in oRow.Cells)
                    {
                        // Every cell is written with the string value type and a plain,
                        // left-aligned font, whatever type the cell itself holds.
                        WriteValue(caExcel,
                           SmartExcel.cExcelFile.ValueTypes.xlString,
                           SmartExcel.cExcelFile.CellFont.xlPlain,
                           SmartExcel.cExcelFile.CellAlignment.xlLeft,
                           SmartExcel.cExcelFile.CellHiddenLocked.None,
                           nRow,
                           nCol,
                           oCell.Value, 0);
                        nCol++;
                    }
                    nRow++;
                }
            }
            finally
            {
                caExcel.CloseFile();
            }
            return true;
        }


        /// <summary>
        /// Copies the arguments into parameters so the library call, which takes each one by ref,
        /// can be given constants and expressions.
        /// </summary>
        static private void WriteValue(SmartExcel.cExcelFile oFile, SmartExcel.cExcelFile.ValueTypes eValueType,
             SmartExcel.cExcelFile.CellFont eFont, SmartExcel.cExcelFile.CellAlignment eAlign,
             SmartExcel.cExcelFile.CellHiddenLocked eLocked, int nRow, int nCol, object oValue, int CellFormat)
        {
            oFile.WriteValue(ref eValueType, ref eFont, ref eAlign, ref eLocked, ref nRow,
                ref nCol, ref oValue, ref CellFormat);
        }
        /// <summary>
        /// Writes one centred, locked header per grid column, in the order of the Columns
        /// collection, starting at column 1.
        /// </summary>
        static private bool SetExcelColumns(DataGridView oGrid, SmartExcel.cExcelFile oExcel)
        {
            int nCol = 1;
            foreach (DataGridViewColumn oCol in oGrid.Columns)
            {
                WriteValue(oExcel,
                   SmartExcel.cExcelFile.ValueTypes.xlString,
                   SmartExcel.cExcelFile.CellFont.xlPlain,
                   SmartExcel.cExcelFile.CellAlignment.xlCenter,
                   SmartExcel.cExcelFile.CellHiddenLocked.Locked,
                   1,
                   nCol,
                   oCol.HeaderText, 0);
                nCol++;
            }
            return true;
        }

        /// <summary>
        /// Resolves the name to a full path and swaps its extension. A relative "report.csv"
        /// becomes report.xls under the current directory, and a name with no extension gets ".xls"
        /// appended.
        /// </summary>
        public static string GetExcelFileName(string sFileName)
        {
            //去掉扩展名，换成xls
            System.IO.FileInfo fi = new System.IO.FileInfo(sFileName);

            return System.IO.Path.ChangeExtension(fi.FullName, ".xls");

        }
    }
}
