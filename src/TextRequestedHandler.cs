using System;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Delegate for the TextRequested event
    /// </summary>
    public delegate void TextRequestedHandler(
        object sender, TextRequestedEventArgs e);
}
