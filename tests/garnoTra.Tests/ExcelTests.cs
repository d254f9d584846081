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
    /// The Excel exports write BIFF2 worksheets; each test reads the records of the file back.
    /// </summary>
    public class ExcelTests : IDisposable
    {
        string m_sFile = Path.Combine(Path.GetTempPath(), "exceltests-" + Guid.NewGuid().ToString("N") + ".xls");

        public void Dispose()
        {
            File.Delete(m_sFile);
        }

        /// <summary>
        /// Record id and body of every record in the file, in order.
        /// </summary>
        List<KeyValuePair<int, byte[]>> ReadRecords()
        {
            List<KeyValuePair<int, byte[]>> oRecords = new List<KeyValuePair<int, byte[]>>();
            using (BinaryReader oReader = new BinaryReader(File.OpenRead(m_sFile)))
            {
                while (oReader.BaseStream.Position < oReader.BaseStream.Length)
                {
                    int nId = oReader.ReadUInt16();
                    oRecords.Add(new KeyValuePair<int, byte[]>(nId, oReader.ReadBytes(oReader.ReadUInt16())));
                }
            }
            return oRecords;
        }

        /// <summary>
        /// LABEL records by "row,col" (0-based): the three attribute bytes and the text.
        /// </summary>
        Dictionary<string, Tuple<byte[], string>> ReadLabels(List<KeyValuePair<int, byte[]>> oRecords)
        {
            Dictionary<string, Tuple<byte[], string>> oLabels = new Dictionary<string, Tuple<byte[], string>>();
            foreach (KeyValuePair<int, byte[]> oRec in oRecords)
            {
                if (oRec.Key != 0x0004)
                    continue;
                byte[] b = oRec.Value;
                Assert.Equal(8 + b[7], b.Length);
                oLabels.Add(BitConverter.ToUInt16(b, 0) + "," + BitConverter.ToUInt16(b, 2),
                    Tuple.Create(new[] { b[4], b[5], b[6] }, Encoding.Default.GetString(b, 8, b[7])));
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
            oList.Items.Add(new ListViewItem(new[] { "00:00:02", new string('v', 300) }));

            Assert.True(ListViewToExcel.ExportToExcel(oList, m_sFile));

            List<KeyValuePair<int, byte[]>> oRecords = ReadRecords();
            Assert.Equal(0x0009, oRecords[0].Key);
            Assert.Equal(new byte[] { 2, 0, 0x10, 0 }, oRecords[0].Value);
            Assert.Equal(0x000A, oRecords[oRecords.Count - 1].Key);
            Assert.Empty(oRecords[oRecords.Count - 1].Value);
            Assert.Equal(new byte[] { 0, 0 }, oRecords.Find(r => r.Key == 0x002B).Value);
            foreach (int nMargin in new[] { 0x26, 0x27, 0x28, 0x29 })
                Assert.Equal(1.5, BitConverter.ToDouble(oRecords.Find(r => r.Key == nMargin).Value, 0));
            // Columns 1..2 become 0..1; the width is kept as given.
            Assert.Equal(new byte[] { 0, 1, 0x20, 0x03 }, oRecords.Find(r => r.Key == 0x0024).Value);

            Dictionary<string, Tuple<byte[], string>> oLabels = ReadLabels(oRecords);
            Assert.Equal(6, oLabels.Count);
            Assert.Equal("Time", oLabels["0,0"].Item2);
            Assert.Equal("Voltage", oLabels["0,1"].Item2);
            Assert.Equal("00:00:01", oLabels["1,0"].Item2);
            Assert.Equal("4.20", oLabels["1,1"].Item2);
            Assert.Equal("00:00:02", oLabels["2,0"].Item2);
            // The length is one byte, so longer text is cut at 255.
            Assert.Equal(new string('v', 255), oLabels["2,1"].Item2);
            // Header cells are locked, record cells not; all right aligned, plain font.
            Assert.Equal(new byte[] { 0x40, 0, 3 }, oLabels["0,1"].Item1);
            Assert.Equal(new byte[] { 0, 0, 3 }, oLabels["2,0"].Item1);
        }

        [Fact]
        public void GridExport_CentresHeadersAndWritesTheBlankNewRow()
        {
            DataGridView oGrid = new DataGridView();
            oGrid.Columns.Add("a", "A");
            oGrid.Columns.Add("b", "B");
            oGrid.Rows.Add("1", 2);

            Assert.True(GridToExcel.ExportToExcel(oGrid, m_sFile));

            List<KeyValuePair<int, byte[]>> oRecords = ReadRecords();
            Assert.Equal(new byte[] { 1, 0 }, oRecords.Find(r => r.Key == 0x002B).Value);
            Assert.Equal(new byte[] { 0, 11, 0x90, 0x01 }, oRecords.Find(r => r.Key == 0x0024).Value);
            Dictionary<string, Tuple<byte[], string>> oLabels = ReadLabels(oRecords);
            Assert.Equal(new byte[] { 0x40, 0, 2 }, oLabels["0,1"].Item1);
            Assert.Equal("B", oLabels["0,1"].Item2);
            Assert.Equal(new byte[] { 0, 0, 1 }, oLabels["1,1"].Item1);
            Assert.Equal("2", oLabels["1,1"].Item2);
            // The grid's new row has null values: written as empty labels.
            Assert.Equal("", oLabels["2,0"].Item2);
            Assert.Equal(6, oLabels.Count);
        }
    }
}
