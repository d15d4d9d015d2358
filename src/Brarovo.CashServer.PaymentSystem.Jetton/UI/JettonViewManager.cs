using Brarovo.CashServer.PaymentSystem.Jetton.UI.Validators;
using Brarovo.Framework.Common.CardProcessor;
using Brarovo.Front.Controllers.Core;
using Brarovo.Front.Localization.Resources;

namespace Brarovo.CashServer.PaymentSystem.Jetton.UI
{
    /// <summary>
    /// Показ диалогов карты braratroCard.
    /// </summary>
    public sealed class JettonViewManager
    {
        /// <summary>
        /// This is a single shared instance. It keeps no state of its own.
        /// </summary>
        public static readonly JettonViewManager Instance = new JettonViewManager();

        public static IViewManager ViewManager
        {
            // The value is read again on each access instead of being cached.
            get { return Controller.ViewManager; }
        }

        /// <summary>Показывает диалог карты; true, если пользователь нажал OK и проверка прошла.</summary>
        public bool ShowOkCancelDialog(CardDialogModel model, DialogValidator validator)
        {
            return ViewManager.ShowPopup(new CardDialogScreenState(model, validator));
        }

        /// <summary>Диалог оплаты картой: прокатанная карта или null, если оплату отменили.</summary>
        public ICardInfo ShowPaymentDialog()
        {
            var model = new CardDialogModel(JettonLocalResources.DialogTitlePayment);
            // The card is returned only after OK. The default validator has then already ensured
            // that it is not null.
            return ShowOkCancelDialog(model, JettonPluginContext.DefaultCardDialogValidator) ? model.Card : null;
        }
    }
}
