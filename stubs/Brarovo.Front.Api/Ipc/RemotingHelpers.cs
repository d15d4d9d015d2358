// Stand-in for Brarovo.Front.Api.Ipc.RemotingHelpers of the Front plugin SDK: remoted SDK objects disconnect
// themselves on Dispose through the function the host sets.
using System;

namespace Brarovo.Front.Api.Ipc
{
    public static class RemotingHelpers
    {
        public abstract class DisconnectableMarshalByRefObject : MarshalByRefObject, IDisposable
        {
            public static Func<MarshalByRefObject, bool> Disconnect;

            public void Dispose() => Disconnect?.Invoke(this);

            public override object InitializeLifetimeService() => null;
        }
    }
}
