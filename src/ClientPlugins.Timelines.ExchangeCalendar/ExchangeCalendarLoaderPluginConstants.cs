/*
 * Holds the type-name keys shared by the plugin's timeline and source-type registrations, plus two
 * cache key strings for client tokens.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarLoaderPluginConstants
    {
        public const string SourceTypeName = "CyveTor/ExchangeCalendar";
        public const string TimelineTypeName = "CyveTor/ExchangeCalendar";
        public const string OfficialTimelineType = TimelineTypeName;
        public const string MsGraphClientTokenCacheKey = "MsGraphClientTokenCache";
        public const string MoveToOutlookAppClientTokenCacheKey = "MoveToOutlookAppClientTokenCache";
    }
}
