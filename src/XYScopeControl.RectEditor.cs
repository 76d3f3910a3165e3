using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LabVIEWXYScope
{
    /// <summary>
    /// Each value equals its index in the direction combo list. Reordering either one corrupts
    /// saved rules.
    /// </summary>
    public enum RioEdgeRule
    {
        Entry,
        Exit,
        NoEntry,
        NoExit,
        Free
    }
}
