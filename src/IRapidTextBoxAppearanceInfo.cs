using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Indexes of the characters that LineInfo counts, in the order of its _characters array.
    /// </summary>
    internal enum CharIndex
    {
        QuotationMark,
        LeftParanthesis,
        RightParanthesis,
        LeftBracket,
        RightBracket,
        LeftCurly,
        RightCurly,
    };
    
    internal interface IRapidTextBoxAppearanceInfo
    {
        TokenSizeInfo TokenSizeInfo { get; }
        /// <summary>
        /// Token sizes depend on the Graphics and Font in use, so this is called again after the
        /// font changes.
        /// </summary>
        void UpdateTokenSizeInfo(Graphics g);
        Font Font { get; set; }
    }
}
