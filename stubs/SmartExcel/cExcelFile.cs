// Stand-in for the outside SmartExcel component, which no package registry serves: a small
// writer of BIFF2 (Excel 2.x) worksheets, written from the published file format and from what
// the program's Excel exports call. Rows and columns are numbered from 1 by the callers.
using System;
using System.IO;
using System.Text;

namespace SmartExcel
{
    /// <summary>
    /// Writes one BIFF2 worksheet record by record: BOF on CreateFile, EOF on CloseFile.
    /// </summary>
    public class cExcelFile
    {
        /// <summary>Type of a cell value; only strings (LABEL records) are written.</summary>
        public enum ValueTypes
        {
            xlString
        }

        /// <summary>Index to the FONT record, kept in bits 7-6 of the second attribute byte.</summary>
        public enum CellFont
        {
            xlPlain = 0
        }

        /// <summary>Horizontal alignment, as in bits 2-0 of the third attribute byte.</summary>
        public enum CellAlignment
        {
            xlLeft = 1,
            xlCenter = 2,
            xlRight = 3
        }

        /// <summary>Protection bits of the first attribute byte.</summary>
        public enum CellHiddenLocked
        {
            None = 0,
            Locked = 0x40
        }

        /// <summary>Margin record identifiers; the margins are in inches.</summary>
        public enum MarginTypes
        {
            xlLeftMargin = 0x26,
            xlRightMargin = 0x27,
            xlTopMargin = 0x28,
            xlBottomMargin = 0x29
        }

        private BinaryWriter m_oWriter;

        /// <summary>
        /// Creates (or overwrites) the file and writes the BOF record of a worksheet.
        /// </summary>
        public void CreateFile(string sFileName)
        {
            m_oWriter = new BinaryWriter(new FileStream(sFileName, FileMode.Create, FileAccess.Write));
            WriteHeader(0x0009, 4);
            m_oWriter.Write((ushort)2);      // BIFF version
            m_oWriter.Write((ushort)0x10);   // worksheet
        }

        /// <summary>
        /// Writes the PRINTGRIDLINES record.
        /// </summary>
        public bool PrintGridLines
        {
            set
            {
                WriteHeader(0x002B, 2);
                m_oWriter.Write((ushort)(value ? 1 : 0));
            }
        }

        /// <summary>
        /// Writes a LEFTMARGIN, RIGHTMARGIN, TOPMARGIN or BOTTOMMARGIN record, fMargin in inches.
        /// </summary>
        public void SetMargin(ref MarginTypes eMargin, ref double fMargin)
        {
            WriteHeader((ushort)eMargin, 8);
            m_oWriter.Write(fMargin);
        }

        /// <summary>
        /// Writes a COLWIDTH record for columns bFirstCol to bLastCol; nWidth is in 1/256 of the
        /// width of the character "0", as the record holds it.
        /// </summary>
        public void SetColumnWidth(ref byte bFirstCol, ref byte bLastCol, ref short nWidth)
        {
            WriteHeader(0x0024, 4);
            m_oWriter.Write((byte)(bFirstCol - 1));
            m_oWriter.Write((byte)(bLastCol - 1));
            m_oWriter.Write(nWidth);
        }

        /// <summary>
        /// Writes oValue as text in a LABEL record at nRow, nCol, with the locked bit, font,
        /// format index nFormat and alignment in its three cell attribute bytes. A null value is
        /// an empty string; text past 255 bytes is cut, as the length is one byte.
        /// </summary>
        public void WriteValue(ref ValueTypes eValueType, ref CellFont eFont, ref CellAlignment eAlign,
            ref CellHiddenLocked eLocked, ref int nRow, ref int nCol, ref object oValue, ref int nFormat)
        {
            byte[] oText = Encoding.Default.GetBytes(Convert.ToString(oValue));
            int nLength = Math.Min(oText.Length, 255);
            WriteHeader(0x0004, 8 + nLength);
            m_oWriter.Write((ushort)(nRow - 1));
            m_oWriter.Write((ushort)(nCol - 1));
            m_oWriter.Write((byte)eLocked);
            m_oWriter.Write((byte)((nFormat & 0x3F) | ((int)eFont << 6)));
            m_oWriter.Write((byte)eAlign);
            m_oWriter.Write((byte)nLength);
            m_oWriter.Write(oText, 0, nLength);
        }

        /// <summary>
        /// Writes the EOF record and closes the file.
        /// </summary>
        public void CloseFile()
        {
            WriteHeader(0x000A, 0);
            m_oWriter.Close();
        }

        private void WriteHeader(ushort nRecord, int nLength)
        {
            m_oWriter.Write(nRecord);
            m_oWriter.Write((ushort)nLength);
        }
    }
}
