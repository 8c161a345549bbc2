using System;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Delegate for the NavigationRequested event.
    /// </summary>
    public delegate void TextNavigationEventHandler(object Sender, 
        TextNavigationEventArgs e);
}
