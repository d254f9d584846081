/*
 * Declares a delegate type that maps one integer value to another.
 */
using garnoTra.BLL;
using System.Windows.Forms;


namespace garnoTra.Dialogs
{
    public delegate int Fun(int value);
}
