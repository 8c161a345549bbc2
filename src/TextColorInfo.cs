/*
 * Pairs the background and foreground colors used for one text style.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public struct TextColorInfo
    {
        public Color BackColor, ForeColor;
    }
}
