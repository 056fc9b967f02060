/*
 * Error codes kept as readonly strings, so they are stored and compared as text. The three-digit
 * codes cover web service and cache problems, and the six-digit codes cover query results.
 */
namespace IXVEVO.SupportAssistant.Engine.Contact
{
    public class ErrorCode
    {
        public static readonly string NotDefined = "-1";

        public static readonly string WebServiceTimeout = "110";
        public static readonly string DeserializationFailed = "100";
        public static readonly string NoServicesInCacheFile = "200";
        public static readonly string NoContactOptionsInCacheFile = "205";
        public static readonly string NoLocalizationInCacheFile = "210";
        public static readonly string ResourcesAlreadyInstalledToday = "230";

        /// <summary>
        /// GetContactOptionInfo returns one of SUCCEED, TIMEOUT_CCLS, OUTSIDE_WORKING_HOURS or
        /// UNKNOWN from this group.
        /// </summary>
        public static readonly string SUCCEED = "000000";
        public static readonly string TIMEOUT_CCLS = "100001";
        public static readonly string TIMEOUT_SFDC = "200001";
        public static readonly string INVALID_QUEUE = "100002";
        public static readonly string INVALID_SFCASE = "200002";
        public static readonly string OUTSIDE_WORKING_HOURS = "100003";
        public static readonly string UNKNOWN = "999999";
    }
}
