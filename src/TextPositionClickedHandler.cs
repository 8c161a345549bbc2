using System;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Delegate for the TextPositionClicked event
    /// </summary>
    public delegate void TextPositionClickedHandler(
        object sender, TextPositionClickedEventArgs e);
}
