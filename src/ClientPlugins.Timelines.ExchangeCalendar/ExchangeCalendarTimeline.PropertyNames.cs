namespace ClientPlugins.Timelines.ExchangeCalendar;

public partial class ExchangeCalendarTimeline
{
    public const string PropertyNameColor = "Color";
    public const string PropertyNameUserToken = "UserToken";
    public const string PropertyNameSerializedTokenCache = "SerializedTokenCache";
    public const string PropertyNameValidUntilUtc = "ValidUntilUtc";
    public const string PropertyNameSerializedTokenCacheFormat = "SerializedTokenCacheFormat";
    public const string PropertyNameExchangeCalendarId = "ExchangeCalendarId";
    public const string PropertyNameSelectedCalendars = "SelectedCalendars";
}
