/*
 * Makes a CheckedListBox ignore left clicks and double-clicks that fall outside every item's
 * rectangle. These are filtered both at the message level and in OnMouseClick, so they never reach
 * the base handling. Static helpers split a Windows lParam into its low and high 16-bit words.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace garnoTra.Controls
{
    public class MyCheckListBox : CheckedListBox
    {
        /// <summary> 
        /// 响应鼠标单击事件
        /// 使鼠标的单击仅在Checkbox上
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // ok becomes true if any item's rectangle contains the click.
            bool ok = false;

            for (int i = 0; i < this.Items.Count; i++)
            {
                if (GetItemRectangle(i).Contains(e.Location))
                    ok = true;
            }
            if (!ok)
                return;
            base.OnMouseClick(e);
        }

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            base.OnItemCheck(ice);
        }


        /// <summary>
        /// 响应鼠标左键单击以及双击事件
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // 0x0201 is WM_LBUTTONDOWN and 0x0203 is WM_LBUTTONDBLCLK. Either is dropped when it
            // lands outside every item.
            if (0x0203 == m.Msg || 0x0201 == m.Msg)
            {
                Point pt = GetPointFromLPARAM(m.LParam.ToInt32());
                bool ok = false;
                for (int i = 0; i < this.Items.Count; i++)
                {
                    if (GetItemRectangle(i).Contains(pt))
                        ok = true;
                }
                if (!ok)
                    return;
            }
            
            base.WndProc(ref m);
                
        }

        public static int GET_X_LPARAM(int lParam)
        {
            // The low word of lParam is x. For 0x001E0050, x is 80.
            return lParam & 0xFFFF;
        }
        public static int GET_Y_LPARAM(int lParam)
        {
            // The high word of lParam is y. For 0x001E0050, y is 30.
            return lParam >> 16;
        }
        public static Point GetPointFromLPARAM(int lParam)
        {
            return new Point(GET_X_LPARAM(lParam), GET_Y_LPARAM(lParam));
        }
        public static int LOW_ORDER(int param)
        {
            return param & 0xffff;
        }
        public static int HIGH_ORDER(int param)
        {
            return param >> 16;
        }
    }

}
