/*
 * Opens the card popup and turns its outcome into a bool. Enter builds the number input and
 * attaches it to the shared model. It then creates the view bound to that model, followed by the
 * controller that handles swipes and OK, and ties both disposables to this state. The result is
 * true only when the popup closed with OK, which the controller does only after the validator
 * accepts the model.
 */
using Brarovo.CashServer.PaymentSystem.Jetton.UI.Validators;
using Brarovo.Front.Common.Ui.MvcFramework;
using Brarovo.Front.Common.Ui.MvcFramework.ModelInterfaces.ValueInput;
using Brarovo.Front.Controllers.Core.Interfaces;
using Brarovo.Front.Main.MVC.States;

namespace Brarovo.CashServer.PaymentSystem.Jetton.UI
{
    /// <summary>
    /// State для карточки лояльности
    /// </summary>
    internal sealed class CardDialogScreenState : PopupState<bool>
    {
        #region Private Member Variables

        private readonly CardDialogModel model;

        private readonly DialogValidator validator;

        #endregion Private Member Variables

        #region Constructors

        /// <summary>
        /// Создает новый объект для состояния карточки лояльности.
        /// </summary>
        public CardDialogScreenState(CardDialogModel model, DialogValidator validator)
        {
            this.model = model;
            this.validator = validator;
        }

        #endregion Constructors

        #region IBaseScreenState Members

        public override View Enter(IPopup popup)
        {
            NumberValueInputModelMode mode = NumberValueInputModelMode.InputNumber;

            var valueInput = AddDisposable(ModelFactory.GetNumberValueInput(mode, 9999999999, 0, 0));
            // This must come before GetView so that the bound view and Sum can see the input
            // model.
            model.InputValue = valueInput;

            var view = GetView<CardDialogView>(model);

            AddDisposable(new CardDialogController(popup, model, validator, InputEvents));

            return view;
        }

        protected override bool ConvertResult(object result)
        {
            return IsDialogResultOk(result);
        }
        #endregion IBaseScreenState Members
    }
}
