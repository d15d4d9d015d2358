/*
 * Screen state for the card plugin's configuration page. It enters only when the plugin-config
 * requirements match and the plugin is available, then shows a page view bound to a new
 * controller.
 */
using Brarovo.CashServer.PaymentSystem.Jetton.UI;
using Brarovo.Front.Controllers;
using Brarovo.Front.Controllers.Extensions;
using Brarovo.Front.Main.MVC;
using Brarovo.Front.Main.MVC.States;

namespace Brarovo.CashServer.PaymentSystem.Jetton
{
    internal sealed class JettonConfigPageState : ScreenState
    {
        protected override bool BeforeEnterOverride(IScreenState oldState, bool navigatingBackward)
        {
            // The && short-circuits, so the availability check, which may show a message, runs
            // only after the requirements pass. If either returns false, the transition is
            // refused.
            return PluginConfigPageRequirements.All.IsMatch() && JettonPluginContext.CheckAvailabilityAndShowMessage();
        }

        public override void Enter()
        {
            var view = ViewFactory.GetView<JettonPageView>(null);
            // AddDisposable ties the controller's lifetime to this state, so it is disposed along
            // with it.
            view.SetController(AddDisposable(new JettonPageController()));
            View = view;
        }
    }
}
