// Stand-in for the Front's controller layer (Brarovo.Front.Controllers[.Core|.Core.Interfaces|.Extensions]):
// the UI dispatcher (runs inline), the main controller, the card reader with its slide handlers, controllers,
// the view manager's contract and the plugin config page requirements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data.Orders;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;
using Brarovo.Front.Controllers.Core.Interfaces;
using Brarovo.Front.Main.MVC.States;
using log4net;

namespace Brarovo.Front.Controllers
{
    [Flags]
    public enum PluginConfigPageRequirements
    {
        None = 0,
        NetworkConfig = 1,
        CashServerConfig = 2,
        All = NetworkConfig | CashServerConfig,
    }

    public sealed class MainControllerInstance
    {
        public static MainControllerInstance Instance { get; } = new MainControllerInstance();

        /// <summary>
        /// Has no setter and no initializer, so it is always false.
        /// </summary>
        public bool StopRequested { get; }

        public IDisposable DisableServerStopping()
        {
            // Returns a disposable that does nothing when disposed, so disabling server stopping
            // has no effect here.
            return Disposable.Empty;
        }
    }

    public sealed class CardProcessor
    {
        private readonly List<KeyValuePair<EventHandler<CardRolledEventArgs>, string>> handlers = new List<KeyValuePair<EventHandler<CardRolledEventArgs>, string>>();

        public static CardProcessor Instance { get; } = new CardProcessor();

        public void AddCardRolledHandler(EventHandler<CardRolledEventArgs> handler, string cardType)
        {
            lock (handlers)
                handlers.Add(new KeyValuePair<EventHandler<CardRolledEventArgs>, string>(handler, cardType));
        }

        public void RemoveCardRolledHandler(EventHandler<CardRolledEventArgs> handler)
        {
            lock (handlers)
                handlers.RemoveAll(h => h.Key == handler);
        }

        public void Slide(string track)
        {
            List<KeyValuePair<EventHandler<CardRolledEventArgs>, string>> current;
            lock (handlers)
                current = handlers.ToList();
            foreach (var handler in current)
            {
                var card = ServiceFactory.Instance.CardParsers.Parsers
                    .Where(p => p.CardType == handler.Value)
                    .Select(p => p.Parse(track))
                    .FirstOrDefault(c => c != null);
                if (card != null)
                    handler.Key(this, new CardRolledEventArgs(card));
            }
        }
    }
}

namespace Brarovo.Front.Controllers.Extensions
{
    public static class PluginConfigPageRequirementsExtensions
    {
        public static bool IsMatch(this PluginConfigPageRequirements requirements)
        {
            return (requirements & ~PluginConfigPageRequirements.All) == 0;
        }
    }
}

namespace Brarovo.Front.Controllers.Core
{
    public static class UiDispatcher
    {
        public static void Execute(Action action)
        {
            action();
        }

        public static T Execute<T>(Func<T> func)
        {
            return func();
        }

        public static void ExecuteAsync<T>(Action<T> action, T argument)
        {
            action(argument);
        }
    }

    public interface IMessageBox
    {
        void ShowOk(string text, string title);

        void ShowOk(string text, string title, bool showIcon);

        void ShowError(string text);
    }

    public struct PopupResult<T> where T : class
    {
        private readonly T value;

        public PopupResult(T value)
        {
            this.value = value;
        }

        public T GetValueOrDefault()
        {
            return value;
        }
    }

    public interface IViewManager
    {
        IMessageBox MessageBox { get; }

        object BackgroundRunner { get; }

        PopupResult<T> ShowChooserPopup<T>(IEnumerable<T> items, string title) where T : class;

        T ShowPopup<T>(PopupState<T> state);

        void ExecuteWithProgressBar(Action action, string message);

        T ExecuteWithProgressBar<T>(Func<T> func, string message);

        bool TryNavigateToCashPage(OrdersPaymentInfo paymentInfo);

        void NavigateBackSafe();
    }

    public abstract class Controller : IDisposable
    {
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        protected readonly ILog Log;

        protected Controller()
        {
            Log = LogFactory.Instance.GetLogger(GetType());
        }

        public static IViewManager ViewManager { get; } = new Main.MVC.ViewManager();

        public static ServiceFactory Services => ServiceFactory.Instance;

        protected T AddDisposable<T>(T disposable) where T : IDisposable
        {
            disposables.Add(disposable);
            return disposable;
        }

        public void Dispose()
        {
            disposables.Dispose();
        }
    }

    public abstract class PopupController : Controller
    {
        private readonly IPopup popup;

        protected PopupController(IPopup popup)
        {
            this.popup = popup;
        }

        protected void ClosePopup(object result)
        {
            popup.Close(result);
        }
    }
}

namespace Brarovo.Front.Controllers.Core.Interfaces
{
    public interface IPopup
    {
        void Close(object result);
    }

    public interface IInputObservable
    {
        IDisposable SubscribeToCardRolled(EventHandler<CardRolledEventArgs> handler, string cardType, int priority);
    }
}
