// Stand-in for Brarovo.Framework.Common.Text.EncodingsManager of the maker's framework: finds the .NET
// encoding for a code page given as a number ("866") or a name ("Cp866", "windows-1251", "ibm866");
// null when the code page is unknown.
using System;
using System.Text;

namespace Brarovo.Framework.Common.Text
{
    public static class EncodingsManager
    {
        public static Encoding GetEncoding(string codePage)
        {
            try
            {
                // Java names the code pages "CpNNN"; .NET knows them by their number.
                var digits = codePage.StartsWith("Cp", StringComparison.OrdinalIgnoreCase) ? codePage.Substring(2) : codePage;
                int number;
                if (int.TryParse(digits, out number))
                    return Encoding.GetEncoding(number);

                return Encoding.GetEncoding(codePage);
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }
    }
}
