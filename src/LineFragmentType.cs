/*
 * Names the kinds of line fragment, with Body fixed at zero.
 */
using System.Data.SqlTypes;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public enum LineFragmentType
    {
        Body = 0,
        Selected,
        Keyword,
        Comment
    };
}
