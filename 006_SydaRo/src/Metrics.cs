namespace SydaRo
{
    /// <summary>The usage metric ids the user controls and the device list report (UsageMetrics).</summary>
    public static class Metrics
    {
        /// <summary>Tracking ids of the popup and product-info links (AddTracking).</summary>
        public static class MetricsKeys
        {
            public const int AdditionalInfoExitHelp = 63;
            public const int AdditionalInfoLaunchCountry = 64;
            public const int AdditionalInfoLaunchCP = 65;
            public const int AdditionalInfoLaunchContactHP = 66;
            public const int AdditionalInfoLaunchHPSA = 67;
            public const int AdditionalInfoLaunchHPSASettings = 68;
            public const int DontSendHelpHPSA = 69;
            public const int OfferDetailsExit = 70;
            public const int ProductInfoLaunchCountry = 71;
            public const int ProductInfoLaunchLegalGarrantyWebPage = 72;
        }

        /// <summary>Error slots (AddErrorInfo); 2 is the remote-session postpone.</summary>
        public enum Counters
        {
            ParsingError = 3
        }
    }
}
