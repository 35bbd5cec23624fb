// Stand-in for the host client's services that the calendar plug-ins use.
using System.Collections.Concurrent;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Client.Timelines.Messaging
{
    /// <summary>Saves timelines with the client's server; here they are kept in memory.</summary>
    public class TimelinesMessageClient
    {
        public ConcurrentDictionary<string, Timeline> SavedTimelines { get; } = new();

        public Task<Timeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.Timestamp = DateTime.UtcNow;
            SavedTimelines[timeline.TimelineKey] = timeline;
            return Task.FromResult(timeline);
        }
    }
}

namespace Oblatix.CyveTor.Client.Main.Logic
{
    public static class ClientColorHelper
    {
        public static System.Drawing.Color FromArgb(int argb) => System.Drawing.Color.FromArgb(argb);
    }
}

namespace Oblatix.CyveTor.Settings
{
    /// <summary>The client's protection of stored passwords.</summary>
    public interface IPE
    {
        string Decrypt(string protectedText);
    }

    /// <summary>Stand-in: the stored text is given back as it is.</summary>
    public class PasswordProtection : IPE
    {
        public string Decrypt(string protectedText) => protectedText;
    }
}

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>A run of days that share one day-start shift.</summary>
    public record DayStartShiftRange(int Start, int End, TimeSpan DayStartShift);

    public static class DayStartShift
    {
        /// <summary>The days startDay..endDay split by day-start shift; one shift is kept here, so one range.</summary>
        public static IEnumerable<DayStartShiftRange> GetAllShiftsForRange(int startDay, int endDay, TimeSpan dayStartShift)
        {
            if (startDay <= endDay)
            {
                yield return new DayStartShiftRange(startDay, endDay, dayStartShift);
            }
        }
    }
}

namespace Oblatix.CyveTor.Enums
{
    public enum TimelineCategories
    {
        Computer,
        Calendar,
        Other
    }
}

namespace Oblatix.CyveTor.Activities
{
    /// <summary>Activity helpers of the host; the plug-ins name only the namespace.</summary>
    public static class ActivityHelper
    {
    }
}

namespace Oblatix.CyveTor.Client.ActivityTimelines
{
    /// <summary>Activity timeline views of the host; the plug-ins name only the namespace.</summary>
    public static class ActivityTimelineHelper
    {
    }
}

namespace Oblatix.CyveTor.Common.Servers.Repositories
{
    /// <summary>Server repositories of the host; the plug-ins name only the namespace.</summary>
    public static class RepositoryHelper
    {
    }
}

namespace Oblatix.CyveTor.Client
{
    public static class Const
    {
        /// <summary>The translation key of a new timeline's title.</summary>
        public const string DefaultTimelineTitle = "Name_NewTimeline";
    }
}

namespace Oblatix.CyveTor.Common.Logging
{
    /// <summary>Logging of the host's common library; the plug-ins name only the namespace.</summary>
    public static class CommonLog
    {
    }
}

namespace Oblatix.CyveTor.Shared.PluginStore
{
    /// <summary>The host's plug-in store; the plug-ins name only the namespace.</summary>
    public static class PluginStoreInfo
    {
    }
}
