// Stand-in for Brarovo.Common.Csv.CsvStream (the maker's library Brarovo.Common): writes a header and records
// as separated values, quoting fields that hold a separator char, a quote or a line break. UTF-8 with BOM.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Brarovo.Common.Csv
{
    public class CsvStream
    {
        private readonly string separator;
        private readonly char[] charsNeedingQuotes;

        public CsvStream(string separator, char[] charsNeedingQuotes)
        {
            this.separator = separator;
            this.charsNeedingQuotes = charsNeedingQuotes.Concat(new[] { '\r', '\n' }).ToArray();
        }

        public void WriteToFile(string path, IEnumerable<string> headers, IEnumerable<IEnumerable<string>> records)
        {
            using (var writer = new StreamWriter(path, false, new UTF8Encoding(true)))
            {
                writer.WriteLine(FormatLine(headers));
                foreach (var record in records)
                {
                    writer.WriteLine(FormatLine(record));
                }
            }
        }

        private string FormatLine(IEnumerable<string> fields)
        {
            return string.Join(separator, fields.Select(Quote));
        }

        private string Quote(string field)
        {
            field = field ?? string.Empty;
            return field.IndexOfAny(charsNeedingQuotes) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
