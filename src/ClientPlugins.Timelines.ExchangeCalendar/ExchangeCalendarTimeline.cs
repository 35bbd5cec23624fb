/*
 * Exposes the Exchange calendar timeline's settings as typed properties stored in the base
 * Timeline's Properties dictionary under the PropertyName keys. Getters go through
 * GetPropertyValueOrDefault, so a key that was never set reads as the type's default, such as 0
 * for Color or null for the strings and arrays. Setters overwrite the entry directly, and setting
 * null keeps the key with a null value.
 */
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public partial class ExchangeCalendarTimeline : Timeline
{
    public int Color
    {
        get => GetPropertyValueOrDefault<int>(PropertyNameColor);
        set => Properties[PropertyNameColor] = value;
    }

    public string? AccessToken
    {
        get => GetPropertyValueOrDefault<string?>(PropertyNameUserToken);
        set => Properties[PropertyNameUserToken] = value;
    }

    /// <summary>
    /// The token cache is stored as int values rather than bytes, and SerializedTokenCacheFormat is
    /// kept beside it in a separate entry.
    /// </summary>
    public int[]? SerializedTokenCache
    {
        get => GetPropertyValueOrDefault<int[]?>(PropertyNameSerializedTokenCache);
        set => Properties[PropertyNameSerializedTokenCache] = value;
    }

    /// <summary>
    /// The expiry is kept as a string, so callers must parse it themselves.
    /// </summary>
    public string? ValidUntilUtc
    {
        get => GetPropertyValueOrDefault<string?>(PropertyNameValidUntilUtc);
        set => Properties[PropertyNameValidUntilUtc] = value;
    }

    public string? SerializedTokenCacheFormat
    {
        get => GetPropertyValueOrDefault<string?>(PropertyNameSerializedTokenCacheFormat);
        set => Properties[PropertyNameSerializedTokenCacheFormat] = value;
    }

    public string? ExchangeCalendarId
    {
        get => GetPropertyValueOrDefault<string?>(PropertyNameExchangeCalendarId);
        set => Properties[PropertyNameExchangeCalendarId] = value;
    }

    public string[]? SelectedCalendars
    {
        get => GetPropertyValueOrDefault<string[]?>(PropertyNameSelectedCalendars);
        set => Properties[PropertyNameSelectedCalendars] = value;
    }

    /// <summary>
    /// Passes every constructor argument straight to Timeline, and this type adds no fields beyond
    /// its Properties entries.
    /// </summary>
    public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string? genericTypeName,
        Func<Timeline, string> getDefaultDisplayName) :
            base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    { }

}
