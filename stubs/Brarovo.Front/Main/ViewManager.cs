// Stand-in for the Front's main MVC (Brarovo.Front.Main.MVC[.States]): the view manager, which records what it
// is asked to show (message boxes, plugin screens), and the screen and popup states.
using System;
using System.Collections.Generic;
using Brarovo.CashServer.Services.Data.Orders;
using Brarovo.Front.Common.Ui.MvcFramework;
using Brarovo.Front.Controllers;
using Brarovo.Front.Controllers.Core;
using Brarovo.Front.Controllers.Core.Interfaces;
using Brarovo.Front.Main.MVC.States;

namespace Brarovo.Front.Main.MVC
{
    public sealed class ViewManager : IViewManager, IMessageBox
    {
        public List<string> Messages { get; } = new List<string>();

        public Dictionary<string, KeyValuePair<Type, PluginConfigPageRequirements>> PluginScreens { get; } = new Dictionary<string, KeyValuePair<Type, PluginConfigPageRequirements>>();

        public IMessageBox MessageBox => this;

        public object BackgroundRunner { get; } = new object();

        public void RegisterPluginScreen<T>(string name, PluginConfigPageRequirements requirements) where T : ScreenState, new()
        {
            PluginScreens[name] = new KeyValuePair<Type, PluginConfigPageRequirements>(typeof(T), requirements);
        }

        public PopupResult<T> ShowChooserPopup<T>(IEnumerable<T> items, string title) where T : class
        {
            // Throws instead of showing anything, so any caller that reaches a chooser or a popup
            // fails at this point.
            throw new NotSupportedException("Chooser popups are WPF views: not shown by the stand-in.");
        }

        public T ShowPopup<T>(PopupState<T> state)
        {
            throw new NotSupportedException("Popups are WPF views: not shown by the stand-in.");
        }

        public void ExecuteWithProgressBar(Action action, string message)
        {
            action();
        }

        public T ExecuteWithProgressBar<T>(Func<T> func, string message)
        {
            return func();
        }

        public bool TryNavigateToCashPage(OrdersPaymentInfo paymentInfo)
        {
            // Always reports success without navigating anywhere.
            return true;
        }

        public void NavigateBackSafe()
        {
        }

        void IMessageBox.ShowOk(string text, string title)
        {
            Messages.Add("ok: " + text);
        }

        void IMessageBox.ShowOk(string text, string title, bool showIcon)
        {
            Messages.Add("ok: " + text);
        }

        void IMessageBox.ShowError(string text)
        {
            Messages.Add("error: " + text);
        }
    }
}

namespace Brarovo.Front.Main.MVC.States
{
    public interface IScreenState
    {
    }

    public sealed class ViewFactory
    {
        public T GetView<T>(object model) where T : View, new()
        {
            return new T { DataContext = model };
        }
    }

    public abstract class ScreenState : IScreenState
    {
        public View View { get; protected set; }

        protected ViewFactory ViewFactory { get; } = new ViewFactory();

        protected virtual bool BeforeEnterOverride(IScreenState oldState, bool navigatingBackward)
        {
            return true;
        }

        public abstract void Enter();

        /// <summary>
        /// Hands the disposable back without keeping it, so nothing here ever disposes it, unlike
        /// Controller.AddDisposable.
        /// </summary>
        protected T AddDisposable<T>(T disposable) where T : IDisposable
        {
            return disposable;
        }
    }

    public abstract class PopupState<T>
    {
        protected ModelFactory ModelFactory { get; } = new ModelFactory();

        protected IInputObservable InputEvents { get; set; }

        public abstract View Enter(IPopup popup);

        protected abstract T ConvertResult(object result);

        protected bool IsDialogResultOk(object result)
        {
            return Equals(result, Common.MessageBox.DialogResult.OK);
        }

        protected TView GetView<TView>(object model) where TView : View, new()
        {
            return new TView { DataContext = model };
        }

        protected TDisposable AddDisposable<TDisposable>(TDisposable disposable) where TDisposable : IDisposable
        {
            return disposable;
        }
    }
}
