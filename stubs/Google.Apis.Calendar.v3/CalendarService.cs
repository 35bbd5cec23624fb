// Replacement for the Google.Apis.Calendar.v3 package, which no registry serves: the Calendar API v3 calls that
// GoogleApiService makes (calendar list, one calendar list entry, events, colours), on Google.Apis' BaseClientService
// and request classes. The base URI is the client's setting "GoogleCalendar-BaseUri", whose default is Google's.
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public const string BaseUriSettingKey = "GoogleCalendar-BaseUri";
        public const string DefaultBaseUri = "https://www.googleapis.com/calendar/v3/";

        public CalendarService(Initializer initializer) : base(initializer)
        {
            CalendarList = new CalendarListResource(this);
            Events = new EventsResource(this);
            Colors = new ColorsResource(this);
        }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        public override string Name => "calendar";
        public override string BaseUri => GlobalAppSettings.Current?.GetSnapshot().Get<string?>(BaseUriSettingKey) ?? DefaultBaseUri;
        public override string BasePath => "calendar/v3/";
        public override IList<string> Features => Array.Empty<string>();

        public virtual CalendarListResource CalendarList { get; }
        public virtual EventsResource Events { get; }
        public virtual ColorsResource Colors { get; }
    }

    public abstract class CalendarBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected CalendarBaseServiceRequest(IClientService service) : base(service)
        {
        }

        public override string HttpMethod => "GET";

        protected void AddParameter(string name, string parameterType, bool isRequired = false) =>
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = isRequired, ParameterType = parameterType });
    }

    public class CalendarListResource(IClientService service)
    {
        public virtual ListRequest List() => new(service);

        public virtual GetRequest Get(string calendarId) => new(service, calendarId);

        public class ListRequest : CalendarBaseServiceRequest<CalendarList>
        {
            public ListRequest(IClientService service) : base(service)
            {
                InitParameters();
            }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string? PageToken { get; set; }

            public override string MethodName => "list";
            public override string RestPath => "users/me/calendarList";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddParameter("pageToken", "query");
            }
        }

        public class GetRequest : CalendarBaseServiceRequest<CalendarListEntry>
        {
            public GetRequest(IClientService service, string calendarId) : base(service)
            {
                CalendarId = calendarId;
                InitParameters();
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public virtual string CalendarId { get; }

            public override string MethodName => "get";
            public override string RestPath => "users/me/calendarList/{calendarId}";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddParameter("calendarId", "path", true);
            }
        }
    }

    public class EventsResource(IClientService service)
    {
        public virtual ListRequest List(string calendarId) => new(service, calendarId);

        public class ListRequest : CalendarBaseServiceRequest<Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service)
            {
                CalendarId = calendarId;
                InitParameters();
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public virtual string CalendarId { get; }

            /// <summary>Whether recurring events are given as their single occurrences.</summary>
            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public virtual bool? SingleEvents { get; set; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public virtual string? TimeMinRaw { get; private set; }

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public virtual string? TimeMaxRaw { get; private set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string? PageToken { get; set; }

            public virtual DateTimeOffset? TimeMinDateTimeOffset
            {
                get => TimeMinRaw == null ? null : DateTimeOffset.Parse(TimeMinRaw);
                set => TimeMinRaw = value?.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
            }

            public virtual DateTimeOffset? TimeMaxDateTimeOffset
            {
                get => TimeMaxRaw == null ? null : DateTimeOffset.Parse(TimeMaxRaw);
                set => TimeMaxRaw = value?.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
            }

            public override string MethodName => "list";
            public override string RestPath => "calendars/{calendarId}/events";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddParameter("calendarId", "path", true);
                AddParameter("singleEvents", "query");
                AddParameter("timeMin", "query");
                AddParameter("timeMax", "query");
                AddParameter("pageToken", "query");
            }
        }
    }

    public class ColorsResource(IClientService service)
    {
        public virtual GetRequest Get() => new(service);

        public class GetRequest : CalendarBaseServiceRequest<Colors>
        {
            public GetRequest(IClientService service) : base(service)
            {
                InitParameters();
            }

            public override string MethodName => "get";
            public override string RestPath => "colors";
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    using Newtonsoft.Json;

    public class CalendarList : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<CalendarListEntry> Items { get; set; } = new List<CalendarListEntry>();
        [JsonProperty("nextPageToken")] public virtual string? NextPageToken { get; set; }
        public virtual string? ETag { get; set; }
    }

    public class CalendarListEntry : IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("summary")] public virtual string? Summary { get; set; }
        [JsonProperty("description")] public virtual string? Description { get; set; }
        [JsonProperty("colorId")] public virtual string? ColorId { get; set; }
        [JsonProperty("backgroundColor")] public virtual string? BackgroundColor { get; set; }
        public virtual string? ETag { get; set; }
    }

    public class Events : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<Event> Items { get; set; } = new List<Event>();
        [JsonProperty("nextPageToken")] public virtual string? NextPageToken { get; set; }
        public virtual string? ETag { get; set; }
    }

    public class Event : IDirectResponseSchema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("summary")] public virtual string? Summary { get; set; }
        [JsonProperty("location")] public virtual string? Location { get; set; }
        [JsonProperty("description")] public virtual string? Description { get; set; }
        [JsonProperty("start")] public virtual EventDateTime Start { get; set; }
        [JsonProperty("end")] public virtual EventDateTime End { get; set; }
        public virtual string? ETag { get; set; }
    }

    /// <summary>An all-day event's date ("yyyy-mm-dd"), or a timed event's RFC 3339 time.</summary>
    public class EventDateTime
    {
        [JsonProperty("date")] public virtual string? Date { get; set; }
        [JsonProperty("dateTime")] public virtual string? DateTimeRaw { get; set; }

        [JsonIgnore]
        public virtual DateTimeOffset? DateTimeDateTimeOffset => DateTimeRaw == null ? null : DateTimeOffset.Parse(DateTimeRaw);
    }

    public class Colors : IDirectResponseSchema
    {
        [JsonProperty("calendar")] public virtual IDictionary<string, ColorDefinition> Calendar { get; set; } = new Dictionary<string, ColorDefinition>();
        public virtual string? ETag { get; set; }
    }

    public class ColorDefinition
    {
        [JsonProperty("background")] public virtual string? Background { get; set; }
        [JsonProperty("foreground")] public virtual string? Foreground { get; set; }
    }
}
