// Stand-in for Brarovo.Framework.Common.Currency.CurrencyHelper: money as text in the current culture.
using System.Globalization;

namespace Brarovo.Framework.Common.Currency
{
    public static class CurrencyHelper
    {
        public static string MoneyToString(decimal value)
        {
            return value.ToString("N2", CultureInfo.CurrentCulture);
        }
    }
}
