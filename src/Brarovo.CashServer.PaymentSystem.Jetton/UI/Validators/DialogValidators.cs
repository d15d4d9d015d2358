/*
 * Checks the card dialog's input before the dialog can close with OK. Each validator returns true
 * when its check passes. On failure, Fail shows the message in an error box through the view
 * manager and returns false. CompositeDialogValidator combines several validators and stops at the
 * first that fails, so the user sees one message at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Data;
using Brarovo.Front.Localization.Resources;

namespace Brarovo.CashServer.PaymentSystem.Jetton.UI.Validators
{
    /// <summary>
    /// Проверка ввода в диалоге карты перед закрытием по OK.
    /// </summary>
    public abstract class DialogValidator
    {
        public abstract bool CheckDialog(CardDialogModel model);

        /// <summary>
        /// Always returns false, so a check can be written as condition || Fail(message), and the
        /// error box appears only when the condition is false.
        /// </summary>
        protected static bool Fail(string message)
        {
            JettonViewManager.ViewManager.MessageBox.ShowError(message);
            return false;
        }
    }

    /// <summary>Все проверки должны пройти.</summary>
    public sealed class CompositeDialogValidator : DialogValidator
    {
        public List<DialogValidator> Validators { get; set; } = new List<DialogValidator>();

        public override bool CheckDialog(CardDialogModel model)
        {
            // All checks the validators in list order and stops at the first false. An empty list
            // passes.
            return Validators.All(validator => validator.CheckDialog(model));
        }
    }

    /// <summary>Карта прокатана.</summary>
    public sealed class CardDialogValidator : DialogValidator
    {
        public override bool CheckDialog(CardDialogModel model)
        {
            return model.Card != null || Fail(PaymentSystemLocalResources.HintSlideCard);
        }
    }

    /// <summary>Сумма пополнения положительна, в пределах настроек и кратна шагу.</summary>
    public sealed class CardDialogReplenishmentValidator : DialogValidator
    {
        public override bool CheckDialog(CardDialogModel model)
        {
            var config = JettonConfig.Instance;
            var sum = model.Sum;
            // A null limit is skipped, and a step that is null, zero or negative is ignored. With
            // min 100, max 5000 and step 50: 250 passes, 260 fails on the step, 50 fails on the
            // minimum, and 0 always fails.
            var valid = sum > 0
                && (config.ReplenishmentMin == null || sum >= config.ReplenishmentMin)
                && (config.ReplenishmentMax == null || sum <= config.ReplenishmentMax)
                && (config.ReplenishmentStep == null || config.ReplenishmentStep <= 0 || sum % config.ReplenishmentStep.Value == 0);
            return valid || Fail(JettonLocalResources.ErrorReplenishmentSum);
        }
    }

    /// <summary>Код операции - GUID.</summary>
    public sealed class CardDialogOperationGuidValidator : DialogValidator
    {
        public override bool CheckDialog(CardDialogModel model)
        {
            try
            {
                // Only the parse matters and the resulting Guid is discarded. A FormatException
                // means the code is not a valid GUID.
                GuidHelper.CreateGuid(model.OperationCode);
                return true;
            }
            catch (FormatException)
            {
                return Fail(JettonLocalResources.UnableToFindOperationMessage);
            }
        }
    }
}
