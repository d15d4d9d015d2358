// Stand-in for Brarovo.CashServer.Services.Core.CashServerServiceProxy: the tray control's client of the
// Cash Server service. Polls the service (stand-in: CashServerHost over .NET Remoting) every second and raises
// its connection changes and notifications on the creating thread's SynchronizationContext.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using Brarovo.CashServer.StandIn.ServiceControl;
using Brarovo.Framework.Common;

namespace Brarovo.CashServer.Services.Core
{
    public sealed class CashServerServiceProxy : IDisposable
    {
        private readonly SynchronizationContext context;
        private readonly CashServerHost host;
        private readonly Timer timer;
        private volatile HostStatus status;
        private Guid instanceId;
        private long lastSequence;
        private volatile bool disposed;

        public CashServerServiceProxy()
        {
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            host = CashServerService.Connect();
            timer = new Timer(_ => Poll(), null, 500, Timeout.Infinite);
        }

        public event EventHandler<EventArgs<bool>> OnServiceConnectionChanged;
        public event Action<string, string> RestartRequired;
        public event Action<string, ServerState?, int> ClientNotification;
        public event Action<string> ShutdownRequired;

        public bool Connected { get { return status != null; } }
        public bool TerminalRegistrationNeeded { get { var s = status; return s != null && s.TerminalRegistrationNeeded; } }
        public bool IsTerminal { get { var s = status; return s != null && s.IsTerminal; } }
        public bool IsMainCash { get { var s = status; return s != null && s.IsMainCash; } }

        public ConnectionManager.ServerConfigParams DefaultConfigParams
        {
            get { return Connected ? Call(() => host.GetDefaultConfigParams()) : null; }
        }

        public bool RegisterTerminal(ConnectionManager.ServerConfigParams configParams, out string error)
        {
            string hostError = null;
            var result = Call(() => host.RegisterTerminal(configParams, out hostError));
            error = hostError;
            return result;
        }

        public bool GetEditOrderWithFiscalizationError() { return Call(() => host.GetEditOrderWithFiscalizationError()); }
        public void SetEditOrderWithFiscalizationError(bool value, string pin) { Call(() => { host.SetEditOrderWithFiscalizationError(value, pin); return 0; }); }
        public void ForceSynchronize() { Call(() => { host.ForceSynchronize(); return 0; }); }
        public string ShowDiagnostics() { return Call(() => host.ShowDiagnostics()); }
        public IDictionary<Guid, string> GetNotClosedSessions() { return Call(() => host.GetNotClosedSessions()); }
        public void EmergencyClose(Guid sessionId, string pin) { Call(() => { host.EmergencyClose(sessionId, pin); return 0; }); }
        public IDictionary<Guid, TerminalLocksInfo> GetLocksByTerminals() { return Call(() => host.GetLocksByTerminals()); }
        public void ResetLocks(Guid terminalId, List<Guid> orderLocks, string pin) { Call(() => { host.ResetLocks(terminalId, orderLocks, pin); return 0; }); }
        public List<string[]> GetOpenCommonOrdersData() { return Call(() => host.GetOrdersData(false, false)); }
        public List<string[]> GetClosedCommonOrdersData() { return Call(() => host.GetOrdersData(true, false)); }
        public List<string[]> GetOpenDeliveryOrdersData() { return Call(() => host.GetOrdersData(false, true)); }
        public List<string[]> GetClosedDeliveryOrdersData() { return Call(() => host.GetOrdersData(true, true)); }
        public IList<KeyValuePair<string, string>> GetPlugins() { return Call(() => host.GetPlugins()); }

        public void Dispose()
        {
            disposed = true;
            timer.Dispose();
        }

        private T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Exception ex) when (ex is RemotingException || ex is SocketException || ex is IOException)
            {
                SetStatus(null);
                throw new BrarovoException("Нет связи с кассовым сервером", ex);
            }
        }

        private void Poll()
        {
            try
            {
                var newStatus = host.GetStatus();
                if (newStatus.InstanceId != instanceId)
                {
                    instanceId = newStatus.InstanceId;
                    lastSequence = 0;
                }
                var notifications = host.GetNotifications(lastSequence);
                SetStatus(newStatus);
                foreach (var notification in notifications)
                {
                    lastSequence = notification.Sequence;
                    Raise(notification);
                }
            }
            catch (Exception ex) when (ex is RemotingException || ex is SocketException || ex is IOException)
            {
                SetStatus(null);
            }
            finally
            {
                if (!disposed)
                {
                    timer.Change(1000, Timeout.Infinite);
                }
            }
        }

        private void SetStatus(HostStatus newStatus)
        {
            var wasConnected = Connected;
            status = newStatus;
            if (wasConnected != (newStatus != null))
            {
                Post(() => OnServiceConnectionChanged?.Invoke(this, new EventArgs<bool>(newStatus != null)));
            }
        }

        private void Raise(HostNotification notification)
        {
            switch (notification.Kind)
            {
                case "restart": Post(() => RestartRequired?.Invoke(notification.Text, notification.Arguments)); break;
                case "shutdown": Post(() => ShutdownRequired?.Invoke(notification.Text)); break;
                default: Post(() => ClientNotification?.Invoke(notification.Text, notification.State, notification.Timeout)); break;
            }
        }

        private void Post(Action action)
        {
            context.Post(_ =>
            {
                if (!disposed)
                {
                    action();
                }
            }, null);
        }
    }
}
