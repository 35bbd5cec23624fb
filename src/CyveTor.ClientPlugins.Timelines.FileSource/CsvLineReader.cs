/*
 * Streams delimited rows from a text file through TextFieldParser, pairing each row's fields with
 * the line number it starts on. GetCsvRows is lazy: the file is opened on first enumeration and
 * closed when enumeration ends, and each TryGetCsvRow call reads one row until the parser reports
 * end of input.
 */
using Microsoft.VisualBasic.FileIO;

namespace CyveTor.ClientPlugins.Timelines.FileSource
{
    public class CsvLineReader
    {
        public static IEnumerable<CsvLine> GetCsvRows(string fileName, string delimiter, bool hasFieldsEnclosedInQuotes)
        {
            using var textFieldParser = new TextFieldParser(fileName);
            textFieldParser.TextFieldType = FieldType.Delimited;
            textFieldParser.SetDelimiters(delimiter);
            textFieldParser.HasFieldsEnclosedInQuotes = hasFieldsEnclosedInQuotes;
            while (TryGetCsvRow(textFieldParser, out var csvLine))
            {
                if (!csvLine.Columns.Any())
                {
                    continue;
                }

                yield return csvLine;
            }
        }

        internal static bool TryGetCsvRow(TextFieldParser textFieldParser, out CsvLine? csvLine)
        {
            csvLine = null;
            // Read before ReadFields because reading advances the parser, so this is the line the
            // row begins on.
            var lineNumber = textFieldParser.LineNumber;
            var fields = textFieldParser.ReadFields();
            if (fields == null)
            {
                return false;
            }

            csvLine = new CsvLine(lineNumber, fields);
            return true;
        }
    }
}
