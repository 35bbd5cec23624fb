// Stand-in calendar servers: what the data file holds for each of them.
namespace CalendarServers;

public record CalendarData(GraphData? Graph, EwsData? Ews, GoogleData? Google);
