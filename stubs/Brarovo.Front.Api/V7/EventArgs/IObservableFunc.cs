// Stand-in for the SDK's notification whose subscribers answer: each subscribed function is asked in turn.
using System;

namespace Brarovo.Front.Api.V7.EventArgs
{
    public interface IObservableFunc<TArg, TResult>
    {
        IDisposable Subscribe(Func<TArg, TResult> handler);
    }
}
