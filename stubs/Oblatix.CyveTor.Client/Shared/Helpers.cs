// Stand-in for the host client's shared helpers.
using System.Text.Json;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class ValueConverter
    {
        /// <summary>Converts a stored value (also a JSON value) to T.</summary>
        public static T To<T>(object? value) => value switch
        {
            null => default!,
            T typed => typed,
            _ => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value))!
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
}

namespace Oblatix.CyveTor.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => Console.Error.WriteLine("error: " + exception.Message);

        public static void WriteInfo(string format, params object[] args) => Console.Error.WriteLine(string.Format(format, args));
    }
}
