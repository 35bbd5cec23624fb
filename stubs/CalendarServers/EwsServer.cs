// Stand-in for Exchange Web Services: FindItem on the calendar folder over HTTPS with Basic credentials, answering
// the items that overlap the asked calendar view (at most the asked count), or the error response the data names.
using System.Globalization;
using System.Text;
using System.Xml.Linq;

namespace CalendarServers;

public record EwsItem(string Id, string Subject, string? Location, string[]? Categories, bool IsAllDayEvent, DateTimeOffset Start, DateTimeOffset End);

public record EwsError(string ResponseClass, string ResponseCode, string MessageText);

public record EwsData(string Username, string Password, EwsError? Error, EwsItem[] Items);

public static class EwsServer
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace M = "http://schemas.microsoft.com/exchange/services/2006/messages";
    private static readonly XNamespace T = "http://schemas.microsoft.com/exchange/services/2006/types";

    public static void Map(WebApplication app, EwsData? data)
    {
        if (data == null)
        {
            return;
        }
        var credentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(data.Username + ":" + data.Password));
        app.MapPost("/EWS/Exchange.asmx", async (HttpContext context) =>
        {
            if (!context.Request.IsHttps)
            {
                return Results.StatusCode(403);
            }
            if (context.Request.Headers.Authorization != credentials)
            {
                context.Response.Headers.WWWAuthenticate = "Basic realm=\"EWS\"";
                return Results.StatusCode(401);
            }
            var request = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
            var view = request.Descendants(M + "CalendarView").Single();
            var folder = request.Descendants(T + "DistinguishedFolderId").Single();
            var message = data.Error != null || (string?)folder.Attribute("Id") != "calendar"
                ? ErrorMessage(data.Error ?? new EwsError("Error", "ErrorFolderNotFound", "The specified folder could not be found in the store."))
                : Items(data.Items,
                    DateTimeOffset.Parse((string)view.Attribute("StartDate")!, CultureInfo.InvariantCulture),
                    DateTimeOffset.Parse((string)view.Attribute("EndDate")!, CultureInfo.InvariantCulture),
                    (int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue);
            var response = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                new XElement(Soap + "Body",
                    new XElement(M + "FindItemResponse", new XAttribute(XNamespace.Xmlns + "m", M), new XAttribute(XNamespace.Xmlns + "t", T),
                        new XElement(M + "ResponseMessages", message)))));
            return Results.Text(response.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        });
    }

    private static XElement ErrorMessage(EwsError error) =>
        new(M + "FindItemResponseMessage", new XAttribute("ResponseClass", error.ResponseClass),
            new XElement(M + "MessageText", error.MessageText),
            new XElement(M + "ResponseCode", error.ResponseCode));

    private static XElement Items(EwsItem[] items, DateTimeOffset start, DateTimeOffset end, int max)
    {
        var found = items.Where(i => i.Start < end && i.End > start).OrderBy(i => i.Start).Take(max).ToArray();
        return new XElement(M + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
            new XElement(M + "ResponseCode", "NoError"),
            new XElement(M + "RootFolder", new XAttribute("TotalItemsInView", found.Length), new XAttribute("IncludesLastItemInRange", true),
                new XElement(T + "Items", found.Select(i => new XElement(T + "CalendarItem",
                    new XElement(T + "ItemId", new XAttribute("Id", i.Id)),
                    new XElement(T + "Subject", i.Subject),
                    i.Categories == null ? null : new XElement(T + "Categories", i.Categories.Select(c => new XElement(T + "String", c))),
                    new XElement(T + "Start", Utc(i.Start)),
                    new XElement(T + "End", Utc(i.End)),
                    new XElement(T + "IsAllDayEvent", i.IsAllDayEvent ? "true" : "false"),
                    i.Location == null ? null : new XElement(T + "Location", i.Location))))));
    }

    private static string Utc(DateTimeOffset value) => value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
}
