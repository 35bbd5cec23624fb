// Stand-in for the host client's shared helpers.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class ValueConverter
    {
        private static readonly JsonSerializerOptions Options = new(JsonSerializerOptions.Web) { Converters = { new JsonStringEnumConverter() } };

        /// <summary>Converts a stored value (also a JSON value) to T.</summary>
        public static T To<T>(object? value) => value switch
        {
            null => default!,
            T typed => typed,
            _ => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, Options), Options)!
        };
    }

    public static class IOHelper
    {
        public static void PerformIOActionWithRetry(Action action, int retries = 3, int delayMilliseconds = 100)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < retries)
                {
                    Thread.Sleep(delayMilliseconds);
                }
            }
        }
    }

    public static class ColorHelper
    {
        /// <summary>A colour as 0xRRGGBB.</summary>
        public static int RgbValuesToColor(int red, int green, int blue) => (red << 16) | (green << 8) | blue;

        /// <summary>A "#RRGGBB" colour as an opaque 0xAARRGGBB.</summary>
        public static int ToArgb(string hexColor) => unchecked((int)0xFF000000) | hexColor.ToRgb();
    }

    public static class RandomColorGenerator
    {
        /// <summary>A colour picked from the name, so one name always gets the same colour.</summary>
        public static int GetRandomColor(string name)
        {
            var seed = name.Aggregate(17, (hash, c) => unchecked(hash * 31 + c));
            var random = new Random(seed);
            return ColorHelper.RgbValuesToColor(random.Next(256), random.Next(256), random.Next(256));
        }
    }

    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action work) => ThreadPool.QueueUserWorkItem(_ => work());
    }

    public static class EnumerableHelper
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T>? source) => source == null || !source.Any();

        public static void Each<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }

    public static class ColorStringExtensions
    {
        /// <summary>A "#RRGGBB" colour as 0xRRGGBB.</summary>
        public static int ToRgb(this string hexColor) => Convert.ToInt32(hexColor.TrimStart('#'), 16) & 0xFFFFFF;
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset value) => value.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
    }

    public static class OaDateExtensions
    {
        /// <summary>The day number of an OLE Automation date.</summary>
        public static int ToJson(this double oaDate) => (int)Math.Floor(oaDate);
    }
}

namespace Oblatix.CyveTor.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => Console.Error.WriteLine("error: " + exception.Message);

        public static void WriteInfo(string format, params object[] args) => Console.Error.WriteLine(string.Format(format, args));
    }
}

namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport
{
    public static class PluginDescriptionExtensions
    {
        public static string GetPluginDetailsDescription(this string title, string? description = null) =>
            string.IsNullOrEmpty(description) || description == title ? title : title + Environment.NewLine + description;

        public static string GetPluginTooltipDescription(this string title, string? description = null) =>
            title.GetPluginDetailsDescription(description);
    }
}

namespace Oblatix.CyveTor.Common.Localization
{
    /// <summary>Translations of the client; here every key stands for itself.</summary>
    public class Translation
    {
        public static Translation Current { get; } = new();

        public string this[string key] => key;
    }
}

namespace Oblatix.CyveTor.Common
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    public class Translator : ITranslator
    {
        public string GetTranslation(string key) => Localization.Translation.Current[key];
    }

    /// <summary>Help topics of the client's web site.</summary>
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
        public const string AuthenticationIssues = "help/authentication-issues";
    }
}

namespace Oblatix.CyveTor.Shared
{
    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }
}

namespace Oblatix.CyveTor.Shared.Time
{
    /// <summary>Time helpers of the host; the plug-ins name only the namespace.</summary>
    public static class TimeHelper
    {
    }
}
