// Stand-in for Brarovo.Front.Api.Ipc.ILog of the Front plugin SDK: the host log a plugin writes to.
namespace Brarovo.Front.Api.Ipc
{
    public interface ILog
    {
        void Info(string message);

        void Warn(string message);

        void Error(string message);
    }
}
