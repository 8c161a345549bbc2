using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using RapidViewExample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RapidTextBoxTests
{
    /// <summary>
    /// A RapidTextBox with the example's settings, painted into a bitmap and clicked as the form
    /// would. The sample controller is the example's (MoveL's Zone hidden).
    /// </summary>
    internal class TestBox : RapidTextBox
    {
        static TestBox()
        {
            Environment.SetEnvironmentVariable("CONTROLLER_DIR", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "controller"));
        }

        public TestBox(RapidSettings settings) : base(settings, new Size(480, 300))
        {
            Settings = settings;
        }

        public TestBox() : this(new RapidSettings())
        {
        }

        public RapidSettings Settings { get; private set; }

        /// <summary>Shows rows 1.. of the text as the whole source.</summary>
        public TestBox Show(params string[] rows)
        {
            SetText(string.Join("\n", rows), 1, 1, rows.Length, true, 1);
            return this;
        }

        public Bitmap PaintToBitmap()
        {
            Bitmap bmp = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                OnPaint(new PaintEventArgs(g, ClientRectangle));
            }
            return bmp;
        }

        public void ClickAt(int x, int y)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        /// <summary>Row height and character advance of the font, measured as the control does.</summary>
        public SizeF Cell
        {
            get
            {
                using (Bitmap bmp = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    return new SizeF(g.MeasureString("AAA", Font).Width - g.MeasureString("AA", Font).Width, (int)g.MeasureString("A", Font).Height);
                }
            }
        }

        /// <summary>X of the middle of a display column in a line drawn as one piece.</summary>
        public int ColumnX(int column)
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                int offset = (int)(g.MeasureString("A", Font).Width - Cell.Width);
                return 27 + offset + (int)((column + 0.5) * Cell.Width);
            }
        }

        /// <summary>Whether a pixel of the colour lies in the rectangle.</summary>
        public static bool Has(Bitmap bmp, Color color, Rectangle area)
        {
            for (int y = Math.Max(0, area.Top); y < Math.Min(bmp.Height, area.Bottom); y++)
            {
                for (int x = Math.Max(0, area.Left); x < Math.Min(bmp.Width, area.Right); x++)
                {
                    if (bmp.GetPixel(x, y).ToArgb() == color.ToArgb())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Whether two bitmaps of the same size hold the same pixels.</summary>
        public static bool Same(Bitmap a, Bitmap b)
        {
            for (int y = 0; y < a.Height; y++)
            {
                for (int x = 0; x < a.Width; x++)
                {
                    if (a.GetPixel(x, y) != b.GetPixel(x, y))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>The band of a row that is shown the given number of rows below the top.</summary>
        public Rectangle RowBand(int shownIndex, int left, int right)
        {
            int h = (int)Cell.Height;
            return new Rectangle(left, shownIndex * h, right - left, h);
        }
    }
}
