using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;

namespace RapidViewExample
{
    /// <summary>
    /// A host for RapidTextBox: a form that shows one RAPID module file and answers the control's
    /// requests for the rows around its top row.
    /// </summary>
    public class Program : Form
    {
        private readonly string[] _rows;
        private readonly RapidSettings _settings = new RapidSettings();
        private readonly RapidTextBox _box;

        public Program(string file)
        {
            _rows = File.ReadAllLines(file);
            Text = Path.GetFileName(file);
            ClientSize = new Size(640, 480);
            _box = new RapidTextBox(_settings, ClientSize);
            _box.TextRequested += (sender, e) => ShowRows(e.TopMostRow);
            Controls.Add(_box);
            ShowRows(1);
        }

        /// <summary>Hands the control a buffer of rows around the top row and moves there.</summary>
        private void ShowRows(int topRow)
        {
            topRow = Math.Max(1, Math.Min(topRow, _rows.Length));
            int start = Math.Max(1, topRow - _settings.BufferSize / 2);
            int count = Math.Min(_settings.BufferSize, _rows.Length - start + 1);
            _box.SetText(string.Join("\n", _rows, start - 1, count), start, topRow, _rows.Length, false, 1);
            _box.GoTo(topRow, -1);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.Run(new Program(args[0]));
        }
    }
}
