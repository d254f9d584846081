using System.Windows.Forms;

namespace garnoTra.Graph
{
    /// <summary>
    /// The record cursor item that JsGraph keeps; the cursor itself is drawn by JsGraph and
    /// TimeLine.DrawCursor.
    /// </summary>
    internal class Cursor : BaseGraphItem
    {
        public Cursor(Control oCtrl) : base(oCtrl)
        {
        }
    }
}
