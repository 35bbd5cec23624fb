/*
 * Fetches calendar appointments from an Exchange Web Services endpoint over SOAP. GetCalendarItems
 * builds an HTTPS binding with the given credentials and a calendar view for the date range.
 * FindCalendarItems then sends a shallow FindItem on the calendar folder and unwraps the first
 * response message into calendar items. A non-success response becomes an exception, and an empty
 * result becomes an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

public class ExchangeCalendarService
{
    public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from,
        DateTime to)
    {
        // The endpoint comes from the "ExchangeCalendar-EwsEndpoint" app setting. If no settings
        // are loaded or the setting is null, a fixed Office 365 EWS address is used.
        Uri endpoint = new Uri(Oblatix.CyveTor.Shared.AppSettings.GlobalAppSettings.Current?.GetSnapshot().Get<string?>("ExchangeCalendar-EwsEndpoint") ?? "https://outlook.office365.com/EWS/Exchange.asmx");
        var basicHttpBinding = new BasicHttpBinding();
        // Transport mode means HTTPS, and the username and password are sent as HTTP basic
        // authentication.
        basicHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
        basicHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
        var endpointAddress = new EndpointAddress(endpoint);
        // The client is disposed when this method returns. This works because FindCalendarItems
        // completes the request before returning rather than deferring it.
        using var port = new ExchangeServicePortTypeClient(basicHttpBinding, endpointAddress);
        {
            port.ClientCredentials.UserName.UserName = username;
            port.ClientCredentials.UserName.Password = password;
        }

        // At most 1000 appointments come back, and the Specified flag must be true or the
        // serializer omits the limit.
        var cv = new CalendarViewType
        {
            StartDate = from,
            EndDate = to,
            MaxEntriesReturned = 1000,
            MaxEntriesReturnedSpecified = true
        };

        return FindCalendarItems(port, cv);
    }

    private static IEnumerable<CalendarItemType> FindCalendarItems(ExchangeServicePortTypeClient port,
        CalendarViewType cv)
    {
        var findItemType = new FindItemType
        {
            Traversal = ItemQueryTraversalType.Shallow,
            ParentFolderIds = new[] { new DistinguishedFolderIdType() },
            Item = cv,
            ItemShape = new ItemResponseShapeType
            {
                BaseShape = DefaultShapeNamesType.AllProperties
            }
        };
        ((DistinguishedFolderIdType)findItemType.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;

        // Send the request and get the response.
        var itemResponse = port.FindItem(new FindItemRequest(null, null, null, null,
            DateTimePrecisionType.Seconds, null, findItemType));

        // Deal with Message results.
        var messageResult = itemResponse.FindItemResponse1.ResponseMessages.Items[0];
        // Only the first response message is checked, since the request names a single folder.
        if (messageResult.ResponseClass != ResponseClassType.Success)
        {
            throw new Exception($"Unexpected response code: {messageResult.ResponseCode} {messageResult.MessageText}");
        }

        // Get the results of the appointments.
        var rootFolder = ((FindItemResponseMessageType)messageResult).RootFolder;
        var folder = (ArrayOfRealItemsType)rootFolder.Item;
        // Items is null when the range holds no appointments.
        if (folder.Items == null)
        {
            return new CalendarItemType[0];
        }

        // Cast is lazy, so an item that is not a CalendarItemType throws only when the caller
        // enumerates the result.
        return folder.Items.Cast<CalendarItemType>();
    }
}
