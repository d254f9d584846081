using System.Drawing;
using System.Windows.Forms;
using garnoTra.BLL;
using garnoTra.Controls;
using garnoTra.Graph;
using Xunit;
using Record = garnoTra.BLL.Record;

namespace garnoTra.Tests
{
    /// <summary>
    /// The chart engine under DeviceLogChart and JsGraph: curves, cursor, value and time mapping,
    /// zoom.
    /// </summary>
    public class GraphTests
    {
        /// <summary>
        /// Opens the chart's protected input and paint handlers to the test.
        /// </summary>
        class TestChart : DeviceLogChart
        {
            public void PaintTo(Graphics g) { OnPaint(new PaintEventArgs(g, ClientRectangle)); }
            public void DoubleClickAt(int x, int y) { OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, x, y, 0)); }
            public void Key(Keys eKey) { OnKeyDown(new KeyEventArgs(eKey)); }
            public void PressAt(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        }

        /// <summary>
        /// A one-channel device with Voltage (red) and Current (green) and one section per size;
        /// records are 2 s apart by device timestamp, voltage rising from 3.6 and current falling
        /// from 2.0, across all sections.
        /// </summary>
        static Channel MakeChannel(params int[] nSectionSizes)
        {
            DeviceConfig oConfig = new DeviceConfig();
            oConfig.Fields.Add(new Field { Name = "Voltage", Units = "V", Factor = 0.01f });
            oConfig.Fields.Add(new Field { Name = "Current", Units = "A", Factor = 0.01f });
            Channel oChannel = new Device(oConfig, new DeviceListItemSetting()).Channels[0];
            int n = 0;
            foreach (int nSize in nSectionSizes)
            {
                oChannel.AppendSection(new Section(oChannel));
                for (int i = 0; i < nSize; i++, n++)
                    oChannel.AppendRecord(new Record { TimeStmp = n * 2000, m_values = new float[] { 3.6f + 0.06f * n, 2.0f - 0.1f * n } });
            }
            return oChannel;
        }

        /// <summary>
        /// Rows of the column x that hold exactly this colour.
        /// </summary>
        static int AverageRow(Bitmap bmp, int xFrom, int xTo, Color oColor)
        {
            int nSum = 0, nCount = 0;
            for (int x = xFrom; x < xTo; x++)
                for (int y = 0; y < bmp.Height; y++)
                    if (bmp.GetPixel(x, y).ToArgb() == oColor.ToArgb())
                    {
                        nSum += y;
                        nCount++;
                    }
            Assert.True(nCount > 0, oColor.Name + " not drawn between x " + xFrom + " and " + xTo);
            return nSum / nCount;
        }

        [Fact]
        public void ChartBoundToChannelDrawsCurvesAndMovesTheCursor()
        {
            Channel oChannel = MakeChannel(11);
            TestChart oChart = new TestChart();
            oChart.Size = new Size(600, 400);
            oChart.Channel = oChannel;
            oChart.Section = oChannel.Sections[0];
            // A record arriving while bound is drawn too: voltage peaks at the right edge.
            oChannel.AppendRecord(new Record { TimeStmp = 22000, m_values = new float[] { 4.5f, 0.9f } });

            Rectangle rc = oChart.ClientRectangle;
            Bitmap bmp = new Bitmap(rc.Width, rc.Height);
            using (Graphics g = Graphics.FromImage(bmp))
                oChart.PaintTo(g);
            // Work area between the 55 wide rulers: rising voltage goes from bottom left to top
            // right, falling current the other way.
            int nMiddle = rc.Height / 2;
            Assert.True(AverageRow(bmp, 60, 80, Color.Red) > nMiddle);
            Assert.True(AverageRow(bmp, rc.Width - 80, rc.Width - 60, Color.Red) < nMiddle);
            Assert.True(AverageRow(bmp, 60, 80, Color.Green) < nMiddle);
            Assert.True(AverageRow(bmp, rc.Width - 80, rc.Width - 60, Color.Green) > nMiddle);
            // Each ruler is drawn in its field's colour in its own column.
            AverageRow(bmp, 0, 55, Color.Red);
            AverageRow(bmp, rc.Width - 55, rc.Width, Color.Green);
            bmp.Dispose();

            // Half way across the 0..22 s axis lies the record at 10 or 12 s; Right moves one on.
            oChart.DoubleClickAt(55 + (rc.Width - 110) / 2, nMiddle);
            int nIndex = oChannel.Sections[0].SelectedIndex;
            Assert.InRange(nIndex, 5, 6);
            oChart.Key(Keys.Right);
            Assert.Equal(nIndex + 1, oChannel.Sections[0].SelectedIndex);
            // A time on a record finds that record.
            Assert.Equal(5, oChannel.Sections[0].FindRecordByTime(10f));

            // Each value label is drawn once: no pixel holds its half-transparent fill laid twice.
            Bitmap bmpTwice = new Bitmap(1, 1);
            using (Graphics g = Graphics.FromImage(bmpTwice))
            using (Brush oFill = new SolidBrush(Color.FromArgb(128, Color.LightGray)))
            {
                g.FillRectangle(SystemBrushes.Info, 0, 0, 1, 1);
                g.FillRectangle(oFill, 0, 0, 1, 1);
                g.FillRectangle(oFill, 0, 0, 1, 1);
            }
            int nTwice = bmpTwice.GetPixel(0, 0).ToArgb();
            bmp = new Bitmap(rc.Width, rc.Height);
            using (Graphics g = Graphics.FromImage(bmp))
                oChart.PaintTo(g);
            for (int x = 55; x < rc.Width - 55; x++)
                for (int y = 0; y < rc.Height; y++)
                    Assert.NotEqual(nTwice, bmp.GetPixel(x, y).ToArgb());

            // With the right ruler selected, a channel of one field still paints.
            oChart.PressAt(rc.Width - 20, nMiddle);
            DeviceConfig oConfig = new DeviceConfig();
            oConfig.Fields.Add(new Field { Name = "Voltage", Units = "V", Factor = 0.01f });
            oChart.Channel = new Device(oConfig, new DeviceListItemSetting()).Channels[0];
            using (Graphics g = Graphics.FromImage(bmp))
                oChart.PaintTo(g);
            bmp.Dispose();
        }

        [Theory]
        [InlineData(3.62f, 4.18f, 3.6f, 100)]
        [InlineData(5f, 5f, 5f, 50)]
        [InlineData(0f, 0f, 0f, 100)]
        public void RulerMapsValueToYWithLowValuesAtTheBottom(float fMin, float fMax, float fValue, int nY)
        {
            DocField oField = new DocField(new Field(), new FieldStyle());
            Ruler oRuler = new Ruler("U", oField, null);
            oRuler.AppendValue(fMax);
            oRuler.AppendValue(fMin);
            oRuler.Move(0, 0, 55, 101);
            Assert.Equal(nY, oRuler.GxtToWnd(fValue));
        }

        [Fact]
        public void TimeLineMapsTimeToXAndBack()
        {
            TimeLine oTimeLine = new TimeLine(null);
            oTimeLine.AppendValue(new Record { AbstractTime = 110 });
            oTimeLine.AppendValue(new Record { AbstractTime = 10 });
            oTimeLine.Move(50, 0, 501, 15);
            Assert.Equal(300f, oTimeLine.GetX(60f), 3);
            Assert.Equal(60f, oTimeLine.GetValueByPos(300), 3);
        }

        /// <summary>
        /// 100 s of 2 s records on a 500 wide work area (x 55 to 554): a rectangle half as wide
        /// shows 50 s, but a 4 pixel one stops at the cap of ten record intervals.
        /// </summary>
        [Theory]
        [InlineData(250, 50)]
        [InlineData(4, 20)]
        public void ZoomByRectStopsAtTenRecordIntervals(int nRectWidth, float fSpan)
        {
            Channel oChannel = MakeChannel(51);
            JsGraph oGraph = new JsGraph(null);
            oGraph.Channel = oChannel;
            oGraph.Move(0, 0, 610, 330);
            oGraph.ZoomByRect(new Rectangle(200, 100, nRectWidth, 4));

            Section oSection = oChannel.Sections[0];
            oGraph.OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, 55, 150, 0));
            float fLeft = oSection.SelectedRecord.AbstractTime;
            oGraph.OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, 554, 150, 0));
            Assert.InRange(oSection.SelectedRecord.AbstractTime - fLeft, fSpan - 3, fSpan + 3);

            oGraph.ZoomReset();
            oGraph.OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, 554, 150, 0));
            Assert.Equal(50, oSection.SelectedIndex);
        }

        [Fact]
        public void AllSectionsTimeLineSpansEverySection()
        {
            Channel oChannel = MakeChannel(11, 10);
            JsGraph oGraph = new JsGraph(null);
            oGraph.IsAllSections = true;
            oGraph.Channel = oChannel;
            oGraph.Move(0, 0, 610, 330);

            oGraph.OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, 554, 150, 0));
            Assert.Same(oChannel.Sections[1], oGraph.Section);
            Assert.Equal(9, oChannel.Sections[1].SelectedIndex);
            oGraph.OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, 55, 150, 0));
            Assert.Same(oChannel.Sections[0], oGraph.Section);
            Assert.Equal(0, oChannel.Sections[0].SelectedIndex);

            // Right from the last record goes to the next section's first, Left back again.
            oChannel.Sections[0].SelectedIndex = 10;
            oGraph.OnKeyDown(new KeyEventArgs(Keys.Right));
            Assert.Same(oChannel.Sections[1], oGraph.Section);
            Assert.Equal(0, oChannel.Sections[1].SelectedIndex);
            oGraph.OnKeyDown(new KeyEventArgs(Keys.Left));
            Assert.Same(oChannel.Sections[0], oGraph.Section);
            Assert.Equal(10, oChannel.Sections[0].SelectedIndex);

            // A double click in the gap (40 to 60 s) before a section selects its first record,
            // never an index outside it.
            oChannel.AppendSection(new Section(oChannel));
            oChannel.AppendRecord(new Record { TimeStmp = 60000, m_values = new float[] { 4f, 1f } });
            oChannel.AppendRecord(new Record { TimeStmp = 62000, m_values = new float[] { 4f, 1f } });
            oGraph.Channel = oChannel;
            foreach (Section oSection in oChannel.Sections)
                oSection.SelectedIndexChanged += (s, e) => Assert.InRange(((Section)s).SelectedIndex, -1, ((Section)s).Records.Count - 1);
            oGraph.OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, 55 + 44 * 499 / 62, 150, 0));
            Assert.Same(oChannel.Sections[2], oGraph.Section);
            Assert.Equal(0, oChannel.Sections[2].SelectedIndex);
        }
    }
}
