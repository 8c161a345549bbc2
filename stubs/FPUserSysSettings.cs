// Stand-in for the pendant's DRAVEVIO.Robotics.Tps.Settings user settings: kept for this process.
using System;

namespace DRAVEVIO.Robotics.Tps.Settings
{
    public class FPUserSysSettings : IDisposable
    {
        private static int s_rapidEditorFontIndex = 5;

        /// <summary>Index of the editor's font size; a new editor starts at the stored one.</summary>
        public int RapidEditorFontIndex
        {
            get { return s_rapidEditorFontIndex; }
            set { s_rapidEditorFontIndex = value; }
        }

        public void Dispose()
        {
        }
    }
}
