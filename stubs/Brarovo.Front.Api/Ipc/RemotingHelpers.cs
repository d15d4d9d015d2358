// Stand-in for Brarovo.Front.Api.Ipc.RemotingHelpers of the Front plugin SDK: the function, set by the host, with
// which remoted SDK objects disconnect themselves.
using System;

namespace Brarovo.Front.Api.Ipc
{
    public static class RemotingHelpers
    {
        public abstract class DisconnectableMarshalByRefObject : MarshalByRefObject
        {
            public static Func<MarshalByRefObject, bool> Disconnect;
        }
    }
}
