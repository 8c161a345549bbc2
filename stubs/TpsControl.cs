// Stand-in for the pendant's DRAVEVIO.Robotics.Tps.Windows.Forms control base and fonts.
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public class TpsControl : Control
    {
    }

    public static class TpsFont
    {
        private static Font s_font16;

        public static Font Font16
        {
            get { return s_font16 ?? (s_font16 = CreateFont("Tahoma", 16F, FontStyle.Regular)); }
        }

        public static Font CreateFont(string name, float size, FontStyle style)
        {
            return new Font(name, size, style);
        }
    }
}
