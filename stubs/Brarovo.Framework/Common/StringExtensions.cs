// Stand-in for the string extensions of Brarovo.Framework.Common (the maker's framework library).
namespace Brarovo.Framework.Common
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
