using System.Linq;
using System.Windows.Forms;
using garnoTra.Dialogs;
using Xunit;

namespace garnoTra.Tests
{
    /// <summary>
    /// The two designer dialogs take their layout and the range choices from their .resx, read
    /// back through System.Resources.Extensions.
    /// </summary>
    public class DialogTests
    {
        [Fact]
        public void DesignerResourcesApply()
        {
            using (DlgNewlyDevice oNewly = new DlgNewlyDevice())
            using (DlgPrintPreview oPreview = new DlgPrintPreview())
            {
                Assert.Equal("Details...", oNewly.Controls["btnDetails"].Text);
                Assert.True(oNewly.Controls["checkedListBox1"].Height > 0);
                ToolStrip oStrip = (ToolStrip)oPreview.Controls["toolStrip1"];
                ToolStripComboBox oRange = (ToolStripComboBox)oStrip.Items["ddlSectionRange"];
                Assert.Equal(new object[] { "Current section", "All sections" }, oRange.Items.Cast<object>());
            }
        }
    }
}
