// Stand-in for Brarovo.Front.Api.IOperationService of the Front plugin SDK: the Front's operations a plugin calls.
namespace Brarovo.Front.Api
{
    public interface IOperationService
    {
        TerminalSettings GetHostTerminalSettings();
    }
}
