// The plainest form of a hidden table: the real offsets are hidden from a reader, so every offset here is 0 and
// the query window is not widened.
namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ResourceConstants
    {
        /// <summary>The day offset at the index.</summary>
        public static double GetDouble(int index) => 0;
    }
}
