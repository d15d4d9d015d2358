/*
 * Drives the card popup by listening to the card reader and to the view's OK event, and writing
 * results into the shared CardDialogModel. The reader is subscribed once for each type in
 * JettonPluginContext.CardTypes. A swiped card is stored on the model, and its label becomes
 * either the owner from the Jetton service or the card's external id. OK closes the popup with an
 * OK result only when DialogValidator accepts the model. Every subscription is registered with
 * AddDisposable so it is released together with the controller.
 */
using System;
using System.Reactive.Disposables;
using Brarovo.Front.Common;
using Brarovo.Front.Common.Ui.MvcFramework;
using Brarovo.Front.Controllers.Core;
using Brarovo.Front.Controllers.Core.Interfaces;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;
using Brarovo.CashServer.PaymentSystem.Jetton.UI.Validators;

namespace Brarovo.CashServer.PaymentSystem.Jetton.UI
{
	/// <summary>
	/// Контроллер для проверки вводов и списания/зачисления средств на карту
	/// </summary>
	internal sealed class CardDialogController : PopupController
	{
		#region Private Member Variables

		private readonly CardDialogModel model;

		private readonly DialogValidator validator;

		#endregion Private Member Variables

		/// <summary>
		/// Создает новый контроллер
		/// </summary>
		public CardDialogController(IPopup control, CardDialogModel model, DialogValidator validator, IInputObservable inputEvents) : base(control)
		{
			if (inputEvents == null)
			{
				throw new ArgumentNullException(@"inputEvents");
			}

			this.model = model;
			this.validator = validator;

			AttachToCardReader(inputEvents);

			Events.BraratroCardViewOk += Events_BraratroCardViewOk;
			// Unsubscribes when the controller is disposed, so a closed dialog stops reacting to
			// OK.
			AddDisposable(Disposable.Create(() => Events.BraratroCardViewOk -= Events_BraratroCardViewOk));
		}

		private void Events_BraratroCardViewOk(object sender, System.Windows.RoutedEventArgs e)
		{
			// If validation fails, the popup stays open.
			if(validator.CheckDialog(model))
				ClosePopup(MessageBox.DialogResult.OK);
		}

		/// <summary>
		/// Регистрация подписок на обработчик событий сканера/ридера карт
		/// </summary>
		private void AttachToCardReader(IInputObservable inputEvents)
		{
			if (inputEvents == null)
			{
				throw new ArgumentNullException(@"inputEvents");
			}

			foreach (var type in JettonPluginContext.CardTypes)
			{
				AddDisposable(inputEvents.SubscribeToCardRolled(OnCardRolledEvent, type, 100));
			}
		}

		/// <summary>
		/// Обработчик событий сканера/ридера карт
		/// </summary>
		private void OnCardRolledEvent(object sender, CardRolledEventArgs e)
		{
			// The event is passed to the UI dispatcher because OnCardRolled writes the model's
			// dependency properties.
			UiDispatcher.ExecuteAsync(OnCardRolled, e.CardInfo);
		}

		private void OnCardRolled(ICardInfo cardInfo)
		{
			model.Card = cardInfo;
			if (JettonConfig.Instance.ShowCardOwnerName)
			{
				string message;
				var card = JettonPluginContext.Service.AuthorizeCard(CardHelper.CardExternalId(cardInfo), out message);
				// If the service returns a card and an empty message, the owner name is shown. Any
				// non-empty message is shown instead, even if a card came back.
				model.CardInfoLabel = message.IsNullOrEmpty() && card != null ? card.Owner : message;
			}
			else
			{
				model.CardInfoLabel = CardHelper.CardExternalId(cardInfo);
			}
		}
	}
}
