/*
 * Exports a two-column ListView with two items to a temporary .xls file, then walks the file as a
 * run of BIFF records and compares the text of every LABEL record, keyed by cell position, with
 * the header and item texts. The file path gets a fresh GUID per test class instance, and Dispose
 * deletes the file after the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using garnoTra.BLL;
using Xunit;

namespace garnoTra.Tests
{
    /// <summary>
    /// The Excel export writes a worksheet; the test reads its text cells back.
    /// </summary>
    public class ExcelTests : IDisposable
    {
        string m_sFile = Path.Combine(Path.GetTempPath(), "exceltests-" + Guid.NewGuid().ToString("N") + ".xls");

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so a test that never wrote the
            // file still disposes cleanly.
            File.Delete(m_sFile);
        }

        /// <summary>
        /// The text of every LABEL record (BIFF2 id 0x0004) by "row,col", 0-based.
        /// </summary>
        Dictionary<string, string> ReadLabels()
        {
            Dictionary<string, string> oLabels = new Dictionary<string, string>();
            using (BinaryReader oReader = new BinaryReader(File.OpenRead(m_sFile)))
            {
                while (oReader.BaseStream.Position < oReader.BaseStream.Length)
                {
                    int nId = oReader.ReadUInt16();
                    // Each record is a 2-byte id, then a 2-byte length, then that many data bytes;
                    // the loop reads record by record to the end of the stream and skips ids other
                    // than LABEL.
                    byte[] b = oReader.ReadBytes(oReader.ReadUInt16());
                    // The LABEL body is read as row in bytes 0-1, column in bytes 2-3, text length
                    // in byte 7 and text from byte 8, decoded with the default code page; a second
                    // label at the same cell makes Add throw.
                    if (nId == 0x0004)
                        oLabels.Add(BitConverter.ToUInt16(b, 0) + "," + BitConverter.ToUInt16(b, 2), Encoding.Default.GetString(b, 8, b[7]));
                }
            }
            return oLabels;
        }

        [Fact]
        public void ListViewExport_WritesHeaderRowThenOneRowPerRecord()
        {
            ListView oList = new ListView();
            oList.Columns.Add("Time");
            oList.Columns.Add("Voltage");
            oList.Items.Add(new ListViewItem(new[] { "00:00:01", "4.20" }));
            oList.Items.Add(new ListViewItem(new[] { "00:00:02", "4.25" }));

            Assert.True(ListViewToExcel.ExportToExcel(oList, m_sFile));

            // Row 0 holds the column headers and each item takes the next row, so the second item
            // "00:00:02", "4.20" lands at "2,0" and "2,1".
            Assert.Equal(new Dictionary<string, string> { { "0,0", "Time" }, { "0,1", "Voltage" }, { "1,0", "00:00:01" },
                { "1,1", "4.20" }, { "2,0", "00:00:02" }, { "2,1", "4.25" } }, ReadLabels());
        }
    }
}
