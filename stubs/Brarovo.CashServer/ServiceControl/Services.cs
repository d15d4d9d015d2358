// Stand-in for the Cash Server's service contract types (Brarovo.CashServer.Services) that the tray control
// Brarovo.CashServer.ServiceControl compiles against.
using System;
using System.Collections.Generic;

namespace Brarovo.CashServer.Services
{
    public class ConnectionManager
    {
        [Serializable]
        public class ServerConfigParams
        {
            public string Code { get; set; }
            public string ErrorMessage { get; set; }
        }
    }

    public enum ServerState
    {
        Joining,
        Running,
        Terminated
    }

    [Serializable]
    public class TerminalLocksInfo
    {
        public string TerminalName { get; set; }
        public List<Guid> OrderLocks { get; set; }
    }
}
