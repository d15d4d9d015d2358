// Stand-in for Brarovo.Framework.Reactive of the maker's framework: RetryWithDelay resubscribes to a
// sequence that failed with TException after a pause, retryCount attempts in all, then passes the last
// error on; a cancelled token stops the retries.
using System;
using System.Reactive.Linq;
using System.Threading;

namespace Brarovo.Framework.Reactive
{
    public static class RetryExtensions
    {
        public static IObservable<TSource> RetryWithDelay<TSource, TException>(this IObservable<TSource> source, int retryCount, TimeSpan delay, CancellationToken token)
            where TException : Exception
        {
            return source.Catch<TSource, TException>(ex =>
            {
                if (retryCount <= 1 || token.IsCancellationRequested)
                    return Observable.Throw<TSource>(ex);

                return Observable.Timer(delay).SelectMany(_ => token.IsCancellationRequested
                    ? Observable.Throw<TSource>(ex)
                    : source.RetryWithDelay<TSource, TException>(retryCount - 1, delay, token));
            });
        }
    }
}
