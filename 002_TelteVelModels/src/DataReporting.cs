using System.Collections.Generic;

namespace TelteVel.Models
{
    /// <summary>The session's usage tracking: the ids of the actions the user took, in order.</summary>
    class DataReporting
    {
        public readonly List<int> TrackingIds = new List<int>();

        public void AddTracking(int trackingId)
        {
            TrackingIds.Add(trackingId);
        }
    }
}
