using IXVEVO.SupportFramework.Common.AppProperties;

namespace ProductConfig
{
    static class UserLocation
    {
        /// <summary>The two-letter code of the user's country, e.g. "US".</summary>
        public static string GetLocation()
        {
            return SharedCommon.UserLocation;
        }
    }
}
