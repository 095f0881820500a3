using System.Collections.Generic;

namespace EmailParserFrontendApp.LeftPanel.Arrows
{
    /// <summary>
    /// Shared by the arrows of one redraw: gives each arrow's vertical part a lane no other
    /// arrow uses over the same height.
    /// </summary>
    public class UsedLanesManager
    {
    }
}
