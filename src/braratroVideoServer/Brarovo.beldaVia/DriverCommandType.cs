/*
 * Enumerates driver lifecycle commands: start, stop, file change, timer tick, waiting for restart,
 * and restart.
 */
namespace Brarovo.beldaVia
{
    public enum DriverCommandType
    {
        StartDriver,
        StopDriver,
        ChangeFile,
        DriverTimer,
        WaitForRestartDriver,
        RestartDriver
    }
}
