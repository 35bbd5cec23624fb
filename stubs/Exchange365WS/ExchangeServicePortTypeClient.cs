// Replacement for the generated Exchange Web Services client, which no registry serves: the FindItem call and
// the types it sends and reads, as EWS SOAP messages on System.ServiceModel.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Exchange365WS;

internal static class Namespaces
{
    internal const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
    internal const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
}

[ServiceContract(Namespace = Namespaces.Messages)]
public interface ExchangeServicePortType
{
    [OperationContract(Action = Namespaces.Messages + "/FindItem", ReplyAction = "*")]
    [XmlSerializerFormat(SupportFaults = true)]
    FindItemResponse FindItem(FindItemRequest request);
}

public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
{
    public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
    {
    }

    public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
}

[MessageContract(IsWrapped = false)]
public class FindItemRequest
{
    [MessageHeader(Namespace = Namespaces.Types)]
    public DateTimePrecisionType DateTimePrecision;

    [MessageBodyMember(Namespace = Namespaces.Messages, Order = 0)]
    public FindItemType FindItem;

    public FindItemRequest()
    {
    }

    /// <summary>Only the date-time precision and the request itself are sent; the other headers are not.</summary>
    public FindItemRequest(object? exchangeImpersonation, object? managementRole, object? mailboxCulture,
        object? requestServerVersion, DateTimePrecisionType dateTimePrecision, object? timeZoneContext, FindItemType findItem)
    {
        DateTimePrecision = dateTimePrecision;
        FindItem = findItem;
    }
}

[MessageContract(IsWrapped = false)]
public class FindItemResponse
{
    [MessageBodyMember(Name = "FindItemResponse", Namespace = Namespaces.Messages, Order = 0)]
    public FindItemResponseType FindItemResponse1;
}

public enum DateTimePrecisionType
{
    Seconds,
    Milliseconds
}

public enum ItemQueryTraversalType
{
    Shallow,
    SoftDeleted,
    Associated
}

public enum DefaultShapeNamesType
{
    IdOnly,
    Default,
    AllProperties
}

public enum DistinguishedFolderIdNameType
{
    calendar
}

public enum ResponseClassType
{
    Success,
    Warning,
    Error
}

[XmlType(Namespace = Namespaces.Messages)]
public class FindItemType
{
    public ItemResponseShapeType ItemShape;

    [XmlElement("CalendarView", typeof(CalendarViewType))]
    public object Item;

    [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Namespaces.Types)]
    public BaseFolderIdType[] ParentFolderIds;

    [XmlAttribute]
    public ItemQueryTraversalType Traversal;
}

[XmlType(Namespace = Namespaces.Types)]
public class ItemResponseShapeType
{
    public DefaultShapeNamesType BaseShape;
}

[XmlType(Namespace = Namespaces.Types)]
public class CalendarViewType
{
    [XmlAttribute]
    public int MaxEntriesReturned;

    [XmlIgnore]
    public bool MaxEntriesReturnedSpecified;

    [XmlAttribute]
    public DateTime StartDate;

    [XmlAttribute]
    public DateTime EndDate;
}

[XmlInclude(typeof(DistinguishedFolderIdType))]
[XmlType(Namespace = Namespaces.Types)]
public abstract class BaseFolderIdType
{
}

[XmlType(Namespace = Namespaces.Types)]
public class DistinguishedFolderIdType : BaseFolderIdType
{
    [XmlAttribute]
    public DistinguishedFolderIdNameType Id;
}

[XmlType(Namespace = Namespaces.Messages)]
public class FindItemResponseType
{
    public ArrayOfResponseMessagesType ResponseMessages;
}

[XmlType(Namespace = Namespaces.Messages)]
public class ArrayOfResponseMessagesType
{
    [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
    public ResponseMessageType[] Items;
}

[XmlInclude(typeof(FindItemResponseMessageType))]
[XmlType(Namespace = Namespaces.Messages)]
public class ResponseMessageType
{
    public string MessageText;

    public string ResponseCode;

    [XmlAttribute]
    public ResponseClassType ResponseClass;
}

[XmlType(Namespace = Namespaces.Messages)]
public class FindItemResponseMessageType : ResponseMessageType
{
    public FindItemParentType RootFolder;
}

[XmlType(Namespace = Namespaces.Types)]
public class FindItemParentType
{
    [XmlElement("Items", typeof(ArrayOfRealItemsType))]
    public object Item;
}

[XmlType(Namespace = Namespaces.Types)]
public class ArrayOfRealItemsType
{
    [XmlElement("CalendarItem", typeof(CalendarItemType))]
    public ItemType[] Items;
}

[XmlType(Namespace = Namespaces.Types)]
public class ItemIdType
{
    [XmlAttribute]
    public string Id;
}

[XmlInclude(typeof(CalendarItemType))]
[XmlType(Namespace = Namespaces.Types)]
public class ItemType
{
    public ItemIdType ItemId;

    public string Subject;

    [XmlArrayItem("String")]
    public string[] Categories;
}

[XmlType(Namespace = Namespaces.Types)]
public class CalendarItemType : ItemType
{
    public DateTime Start;

    public DateTime End;

    public bool IsAllDayEvent;

    public string Location;
}
