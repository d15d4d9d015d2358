// Stand-in for Brarovo.Framework.Common.Pair<T1,T2>: an ordered pair of values.
namespace Brarovo.Framework.Common
{
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; private set; }

        public TSecond Second { get; private set; }
    }
}
