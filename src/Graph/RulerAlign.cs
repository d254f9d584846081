/*
 * Defines which side, left or right, a ruler aligns to.
 */
using System.Windows.Forms;

namespace garnoTra.Graph
{
    public enum RulerAlign
    {
        Left,
        Right
    }
}
