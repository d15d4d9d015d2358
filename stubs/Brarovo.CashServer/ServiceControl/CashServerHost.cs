// Stand-in for the Cash Server service's remote endpoint: answers the tray control's proxy
// (Brarovo.CashServer.Services.Core.CashServerServiceProxy) from CashServerState and queues its notifications.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brarovo.CashServer.Services;
using Brarovo.Framework.Common;

namespace Brarovo.CashServer.StandIn.ServiceControl
{
    [Serializable]
    public class HostStatus
    {
        public Guid InstanceId;
        public bool TerminalRegistrationNeeded;
        public bool IsTerminal;
        public bool IsMainCash;
    }

    [Serializable]
    public class HostNotification
    {
        public long Sequence;
        public string Kind;
        public string Text;
        public string Arguments;
        public ServerState? State;
        public int Timeout;
        public DateTime At;
    }

    public class CashServerHost : MarshalByRefObject
    {
        private readonly Guid instanceId = Guid.NewGuid();
        private readonly List<HostNotification> notifications = new List<HostNotification>();
        private readonly string statePath;
        private readonly CashServerState state;
        private long sequence;

        public CashServerHost(string statePath, bool resetTerminalSynchronization)
        {
            this.statePath = statePath;
            state = CashServerState.Load(statePath);
            if (resetTerminalSynchronization)
            {
                var seed = CashServerState.Seed();
                state.Sessions = seed.Sessions;
                state.Orders = seed.Orders;
                state.Locks = seed.Locks;
                state.LastReset = DateTime.Now;
                state.Save(statePath);
            }
            Queue("notify", null, null, state.Registered ? ServerState.Running : ServerState.Joining, 0);
        }

        /// <summary>
        /// Returning null gives the published host a lease that never expires, unlike the default
        /// lease of MarshalByRefObject, after which Remoting disconnects the object and calls from
        /// the tray control's proxy fail.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Queue(string kind, string text, string arguments, ServerState? serverState, int timeout)
        {
            lock (notifications)
            {
                DropOldNotifications();
                notifications.Add(new HostNotification { Sequence = ++sequence, Kind = kind, Text = text, Arguments = arguments, State = serverState, Timeout = timeout, At = DateTime.UtcNow });
            }
        }

        public List<HostNotification> GetNotifications(long afterSequence)
        {
            lock (notifications)
            {
                DropOldNotifications();
                return notifications.Where(n => n.Sequence > afterSequence).ToList();
            }
        }

        // a notification is kept 10 s, so that a client (re)connecting later is not shown stale ones
        private void DropOldNotifications()
        {
            notifications.RemoveAll(n => n.At <= DateTime.UtcNow.AddSeconds(-10));
        }

        public HostStatus GetStatus()
        {
            lock (state)
            {
                return new HostStatus { InstanceId = instanceId, TerminalRegistrationNeeded = !state.Registered, IsTerminal = state.Role == "Terminal", IsMainCash = state.Role == "Main" };
            }
        }

        public ConnectionManager.ServerConfigParams GetDefaultConfigParams()
        {
            lock (state)
            {
                return new ConnectionManager.ServerConfigParams { Code = state.TerminalCode };
            }
        }

        public bool RegisterTerminal(ConnectionManager.ServerConfigParams configParams, out string error)
        {
            lock (state)
            {
                if (configParams.Code != state.RegistrationCode)
                {
                    error = "Неверный код регистрации";
                    return false;
                }
                state.Registered = true;
                state.TerminalCode = configParams.Code;
                Save();
            }
            error = null;
            Queue("notify", null, null, ServerState.Running, 0);
            return true;
        }

        public bool GetEditOrderWithFiscalizationError()
        {
            lock (state) return state.EditOrderWithFiscalizationError;
        }

        public void SetEditOrderWithFiscalizationError(bool value, string pin)
        {
            lock (state)
            {
                CheckPin(pin);
                state.EditOrderWithFiscalizationError = value;
                Save();
            }
        }

        public void ForceSynchronize()
        {
            lock (state)
            {
                if (string.IsNullOrEmpty(state.CardAddress))
                {
                    throw new BrarovoException("Не задан адрес сервера braratroCARD");
                }
                state.LastCardSyncRequest = DateTime.Now;
                Save();
            }
        }

        public string ShowDiagnostics()
        {
            lock (state)
            {
                return string.Format("braratroCARD: {0}\nПоследний запрос синхронизации: {1}\nПоследнее восстановление данных: {2}",
                    string.IsNullOrEmpty(state.CardAddress) ? "адрес не задан" : state.CardAddress,
                    state.LastCardSyncRequest?.ToString("dd.MM.yyyy HH:mm:ss") ?? "нет",
                    state.LastReset?.ToString("dd.MM.yyyy HH:mm:ss") ?? "нет");
            }
        }

        public IDictionary<Guid, string> GetNotClosedSessions()
        {
            lock (state)
            {
                return state.Sessions.Where(s => s.ClosedAt == null)
                    .ToDictionary(s => s.Id, s => string.Format("Смена №{0} от {1:dd.MM.yyyy HH:mm}, {2}", s.Number, s.OpenedAt, s.Cashier));
            }
        }

        public void EmergencyClose(Guid sessionId, string pin)
        {
            lock (state)
            {
                CheckPin(pin);
                var session = state.Sessions.FirstOrDefault(s => s.Id == sessionId && s.ClosedAt == null);
                if (session == null)
                {
                    throw new BrarovoException("Кассовая смена не найдена или уже закрыта");
                }
                session.ClosedAt = DateTime.Now;
                Save();
            }
        }

        public IDictionary<Guid, TerminalLocksInfo> GetLocksByTerminals()
        {
            lock (state)
            {
                return state.Locks.Where(l => l.OrderIds.Count > 0)
                    .ToDictionary(l => l.TerminalId, l => new TerminalLocksInfo { TerminalName = l.TerminalName, OrderLocks = l.OrderIds.ToList() });
            }
        }

        public void ResetLocks(Guid terminalId, List<Guid> orderLocks, string pin)
        {
            lock (state)
            {
                CheckPin(pin);
                var terminalLock = state.Locks.FirstOrDefault(l => l.TerminalId == terminalId);
                terminalLock?.OrderIds.RemoveAll(orderLocks.Contains);
                Save();
            }
        }

        public List<string[]> GetOrdersData(bool closed, bool delivery)
        {
            lock (state)
            {
                return state.Orders.Where(o => (o.ClosedAt != null) == closed && o.IsDelivery == delivery).Select(o =>
                {
                    var row = new List<string> { o.Source, o.ExternalNumber, o.CreatedAt.ToString("dd.MM.yyyy"), o.CreatedAt.ToString("HH:mm:ss") };
                    if (closed)
                    {
                        row.Add(o.ClosedAt.Value.ToString("dd.MM.yyyy"));
                        row.Add(o.ClosedAt.Value.ToString("HH:mm:ss"));
                    }
                    row.Add(o.Number.ToString());
                    row.Add(o.Sum.ToString("0.00", CultureInfo.InvariantCulture));
                    if (!closed && !delivery) row.Add(o.Status);
                    if (delivery) row.Add(o.DeliveryType);
                    if (delivery && !closed) row.Add(o.DeliveryStatus);
                    return row.ToArray();
                }).ToList();
            }
        }

        public IList<KeyValuePair<string, string>> GetPlugins()
        {
            lock (state)
            {
                return state.Plugins.Select(p => new KeyValuePair<string, string>(p.Name + " " + p.Version, p.Status)).ToList();
            }
        }

        private void CheckPin(string pin)
        {
            if (!state.Users.Any(u => u.Pin == pin))
            {
                throw new BrarovoException("Неверный PIN");
            }
        }

        private void Save()
        {
            state.Save(statePath);
        }
    }
}
