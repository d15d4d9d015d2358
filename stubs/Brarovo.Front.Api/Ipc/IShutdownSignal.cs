// Stand-in for Brarovo.Front.Api.Ipc.IShutdownSignal of the Front plugin SDK: asks a plugin host to stop.
namespace Brarovo.Front.Api.Ipc
{
    public interface IShutdownSignal
    {
        void Shutdown();
    }
}
