using Oblatix.CyveTor.Plugins.Timelines;

namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard
{
    public enum FileSourceType
    {
        Csv
    }

    public class FileSourceTimeline : Timeline
    {
        public const string PropertyNameFileSourceType = "FileSourceType";
        public const string PropertyNameCsvSourceSettings = "CsvSourceSettings";

        public FileSourceType FileSourceType
        {
            get => GetPropertyValueOrDefault<FileSourceType>(PropertyNameFileSourceType);
            set => Properties[PropertyNameFileSourceType] = value;
        }

        public CsvFileSourceSettingsDto CsvSourceSettings
        {
            get => GetPropertyValueOrDefault<CsvFileSourceSettingsDto>(PropertyNameCsvSourceSettings);
            set => Properties[PropertyNameCsvSourceSettings] = value;
        }

        public FileSourceTimeline(TimelineType timelineType, string typeName, string? genericTypeName,
            Func<Timeline, string> getDefaultDisplayName) :
                base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        { }
    }
}
