// Stand-in for Brarovo.CashServer.Services.Data: users, cash registers (which keep what they print),
// cafe sessions, lock tokens, the order saver and the "server entities updated" signal.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Subjects;
using System.Xml.Linq;

namespace Brarovo.CashServer.Services.Data
{
    public interface IUser
    {
    }

    public sealed class User : IUser
    {
    }

    public interface ICashRegister
    {
        void Print(XElement markup, bool wait);
    }

    public sealed class CashRegister : ICashRegister
    {
        private readonly List<XElement> printed = new List<XElement>();

        public List<XElement> Printed { get { lock (printed) return new List<XElement>(printed); } }

        public void Print(XElement markup, bool wait)
        {
            lock (printed)
                printed.Add(new XElement(markup));
        }
    }

    public interface ICafeSession
    {
        Guid Id { get; }

        ICashRegister CashRegister { get; }
    }

    public sealed class CafeSession : ICafeSession
    {
        public CafeSession(ICashRegister cashRegister)
        {
            Id = Guid.NewGuid();
            CashRegister = cashRegister;
        }

        public Guid Id { get; private set; }

        public ICashRegister CashRegister { get; private set; }
    }

    public interface IOrderMultiSaver
    {
    }

    public static class ServerEntitiesUpdateFinished
    {
        private static readonly Subject<Unit> subject = new Subject<Unit>();

        public static IObservable<Unit> Observable => subject;

        public static void Raise()
        {
            subject.OnNext(Unit.Default);
        }
    }
}

namespace Brarovo.CashServer.Services.Data.LockInfo
{
    public interface ILockedObjectsToken : IDisposable
    {
    }

    public sealed class LockedObjectsToken : ILockedObjectsToken
    {
        public void Dispose()
        {
        }
    }
}
