// Stand-in for Brarovo.Framework.Common.Barcodes.BarcodeHelper of the maker's framework: tells a DataMatrix
// commodity mark (GS1 element string with AI 01 + AI 21, or the 29-character tobacco pack mark) apart from other barcodes.
namespace Brarovo.Framework.Common.Barcodes
{
    public static class BarcodeHelper
    {
        private const char GroupSeparator = '\u001d';
        private const string SymbologyPrefix = "]d2";
        private const int GtinLength = 14;
        private const int PackMarkLength = 29;
        private const int PackMarkSerialLength = 7;

        public static Barcode Parse(string text)
        {
            var body = text.StartsWith(SymbologyPrefix) ? text.Substring(SymbologyPrefix.Length) : text;
            body = body.TrimStart(GroupSeparator);

            // GS1: (01) GTIN, (21) serial up to the group separator, further AIs after it.
            const int serialStart = 2 + GtinLength + 2;
            if (body.Length > serialStart && body.StartsWith("01") && IsDigits(body, 2, GtinLength)
                && string.CompareOrdinal(body, 2 + GtinLength, "21", 0, 2) == 0)
            {
                var serialEnd = body.IndexOf(GroupSeparator, serialStart);
                var serial = serialEnd < 0 ? body.Substring(serialStart) : body.Substring(serialStart, serialEnd - serialStart);
                if (serial.Length > 0)
                    return new BarcodeDataMatrix { Text = text, Gtin = body.Substring(2, GtinLength), SerialNumber = serial };
            }

            // Tobacco pack: GTIN 14 + serial 7 + price 4 + check code 4.
            if (text.Length == PackMarkLength && IsDigits(text, 0, GtinLength))
                return new BarcodeDataMatrix { Text = text, Gtin = text.Substring(0, GtinLength), SerialNumber = text.Substring(GtinLength, PackMarkSerialLength) };

            return new Barcode { Text = text };
        }

        private static bool IsDigits(string text, int start, int length)
        {
            for (var i = start; i < start + length; i++)
            {
                if (text[i] < '0' || text[i] > '9')
                    return false;
            }

            return true;
        }
    }
}
