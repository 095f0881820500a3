using System.Collections.Generic;
using System.Linq;

namespace EmailParserFrontendApp.LeftPanel.Arrows
{
    /// <summary>
    /// Shared by the arrows of one redraw: gives each arrow's vertical part the first lane no
    /// other arrow uses over the same height.
    /// </summary>
    public class UsedLanesManager
    {
        private const double MARGIN = 3;
        private List<List<KeyValuePair<double, double>>> lanes = new List<List<KeyValuePair<double, double>>>();

        public int TakeLane(double top, double bottom)
        {
            int lane = 0;
            while (lane < lanes.Count && lanes[lane].Any(used => top - MARGIN < used.Value && used.Key < bottom + MARGIN))
            {
                lane++;
            }
            if (lane == lanes.Count)
            {
                lanes.Add(new List<KeyValuePair<double, double>>());
            }
            lanes[lane].Add(new KeyValuePair<double, double>(top, bottom));
            return lane;
        }
    }
}
