using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Enumeration type of indexes used to store movements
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
