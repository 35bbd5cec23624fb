/*
 * Holds the Microsoft Graph scopes, client id and redirect URI that Office365Authentication passes
 * to MSAL when it acquires tokens.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class AuthenticationConstants
{
    public static string[] GraphScopes =
    {
        "user.readBasic.all",
        "calendars.readBasic",
        "calendars.read",
        "SCOPE_PLACEHOLDER"
    };

    public const string ClientId = "00000000-0000-0000-0000-000000000000";
    public const string ReplyUri = "http://localhost";
}
