/*
 * Takes a card payment for an order and can reverse it. Processing first asks the UI for a card
 * swipe. It then checks the card with the remote service: the card must be active, have an
 * operation mapped to this payment type, have uses left and have a limit that covers the sum. Only
 * then does the base class run the transaction. PerformTransaction pays through the service and
 * may also run category operations computed from the order. Their cheque rows are merged into the
 * payment cheque, and their ids are kept so that cancel and storno can reverse them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brarovo.Card.Presentation;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;
using Brarovo.Framework.Common.Currency;
using Brarovo.Framework.Data;
using Brarovo.CashServer.Data;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data;
using Brarovo.CashServer.Services.Data.LockInfo;
using Brarovo.CashServer.Services.Data.Orders;
using Brarovo.CashServer.Services.EntityBuilders.Orders;
using Brarovo.CashServer.Services.Extensions;
using Brarovo.CashServer.Services.Helpers;
using Brarovo.Front.Controllers.Core;
using Brarovo.Front.Localization.Resources;

using Brarovo.CashServer.PaymentSystem.Jetton.Cards;
using Brarovo.CashServer.PaymentSystem.Jetton.Cheques;
using Brarovo.CashServer.PaymentSystem.Jetton.Exceptions;
using Brarovo.CashServer.PaymentSystem.Jetton.Settings;
using Brarovo.CashServer.PaymentSystem.Jetton.UI;

namespace Brarovo.CashServer.PaymentSystem.Jetton {
  /// <summary>
  /// Платежная схема с использованием карты Jetton.
  /// </summary>
  public sealed class JettonPaymentItem : CardPaymentItem<JettonCardTransaction>, IJettonPaymentItem {
    /// <summary>
    /// Card bound to this payment. It is set on the first accepted swipe and later used to reject a
    /// different card, and to build transactions, cheques and the order transaction's card number.
    /// </summary>
    private JettonCard card;
    /// <summary>
    /// Ids of the category operations that succeeded during payment. It stays null unless
    /// additional operations ran; cancel and storno reverse each id listed here.
    /// </summary>
    private List<Guid> additionalOperationsId;

    public override bool AsyncProcessSupported => false;

    public JettonCard Card {
      get { return card; }
      set { card = value; }
    }

    public List<Guid> AdditionalOperationsId {
      get { return additionalOperationsId; }
      set { this.additionalOperationsId = value; }
    }

    private JettonPaymentItem() { }

    public JettonPaymentItem(Guid id, IPaymentType paymentType, decimal sum) : base(id, paymentType, sum) {
    }

    protected override void ExecuteProcessingOperation(
        IBaseOrderBuilder orderBuilder,
        ILockedObjectsToken token,
        ICafeSession cafeSession,
        IUser cashier,
        IOrderMultiSaver orderSaver,
        Action<string> changeProgressBarMessage = null) {
      // Availability is checked before any dialog is shown, so an unavailable plugin throws
      // without UI interaction.
      JettonPluginContext.CheckAvailabilityThrow();
      // The dialog runs through UiDispatcher; a null result means no card was given and is handled
      // by the else branch.
      ICardInfo cardInfo = UiDispatcher.Execute(() => JettonViewManager.Instance.ShowPaymentDialog());
      if (cardInfo != null) {
        var cardExternalId = CardHelper.CardExternalId(cardInfo);
        // When a card is already stored, only that same card is accepted. A mismatch marks the
        // item Error, saves the order under the lock token and throws.
        if (Card != null) {
          if (Card.ExternalId != cardExternalId) {
            Status = PaymentItemStatus.Error;
            orderBuilder.ToBaseOrder().Save(token);
            throw new JettonException(JettonLocalResources.IncorrectCardSlided);
          }
        } else {
          Card = new JettonCard(cardExternalId);
        }
        Log.DebugFormat("Card accepted: {0}", Card);

        // For a nominal payment type the nominal, not Sum, is checked and paid; e.g. nominal 500
        // with Sum 320 checks 500.
        var sumToPay = NonCashType.HasNominal ? NonCashType.Nominal : Sum;
        ExecutePaymentOperation(cardExternalId, sumToPay, orderBuilder, token, cafeSession, cashier, orderSaver);
      } else {
        // The Error status is persisted by saving the order before the exception leaves the
        // method.
        Status = PaymentItemStatus.Error;
        orderBuilder.ToBaseOrder().Save(token);
        throw new JettonException(JettonLocalResources.OperationCancelled);
      }
    }

    private void ExecutePaymentOperation(string cardExternalId, decimal sumToPay, IBaseOrderBuilder orderBuilder, ILockedObjectsToken token, ICafeSession cafeSession, IUser cashier, IOrderMultiSaver orderSaver) {
      decimal maxLimit = default(decimal);
      string errorMessage;
      // False with an empty message means the limit is below the sum, so the balance message with
      // maxLimit is shown. A non-empty message comes from the activation, mapping or uses checks
      // and is shown as an error.
      if (!CheckMaxLimitForPaymentCard(cardExternalId, sumToPay, ref maxLimit, out errorMessage)) {
        if (string.IsNullOrEmpty(errorMessage)) {
          Log.DebugFormat("Card balance is not enough: {0}", Card);
          UiDispatcher.Execute(delegate {
            Controller.ViewManager.MessageBox.ShowOk(string.Format(JettonLocalResources.BalanceErrorTextOk, CurrencyHelper.MoneyToString(maxLimit)),
              "braratroCard", false);
          });
        } else {
          UiDispatcher.Execute(delegate {
            Controller.ViewManager.MessageBox.ShowError(errorMessage);
          });
        }

        Status = PaymentItemStatus.Error;
        orderBuilder.ToBaseOrder().Save(token);
        throw new JettonException(JettonLocalResources.OperationCancelled);
      }

      // Base processing, which leads to CreateTransaction and PerformTransaction, starts only
      // after every check has passed.
      base.ExecuteProcessingOperation(orderBuilder, token, cafeSession, cashier, orderSaver);
    }

    /// <summary>
    /// Проверка лимита на операцию на совершение платежа (регистрацию оплаты) картой.
    /// </summary>
    /// <param name="cardExternalId">Внешний номер карты (трекер).</param>
    /// <param name="sumToPay">Сумма к оплате.</param>
    /// <param name="maxLimit">Максимальное значение лимита (остаток) по карте на операцию.</param>
    /// <param name="errorMessage">Если сумма к оплате превышает лимит по карте - здесь сообщение об ошибке (если оно есть) или null (так как используется свое сообщение).</param>
    private bool CheckMaxLimitForPaymentCard(string cardExternalId, decimal sumToPay, ref decimal maxLimit, out string errorMessage) {
      // Service failures do not produce a false result: an error message or a null card throws
      // BrarovoException.
      var card = JettonPluginContext.Service.AuthorizeCard(cardExternalId, out errorMessage);

      if (!string.IsNullOrEmpty(errorMessage) || card == null) {
        Log.Error("Exception during call method of braratroCard service");
        throw new BrarovoException(errorMessage);
      }

      if (card.State != ActivityStatus.Active) {
        errorMessage = JettonLocalResources.CardActivationError;
        Log.DebugFormat("Card {0} is not ativated", card.Track);
        return false;
      }

      // The operation is chosen by whether its ExternalMapping contains this payment type's Id as
      // a string; the first match wins.
      var operation = card.Operations.FirstOrDefault( o => o.ExternalMapping.Contains(Type.Id.ToString()));

      if (operation == null) {
        errorMessage = JettonLocalResources.PaymentItemError;
        Log.Error("There is no Card operations associated with payment type " + Type.Name + ". Check your braratroCard settings");
        return false;
      }
          
      // A null UsesLeft means no use count is enforced; only exactly zero rejects.
      if(operation.UsesLeft.HasValue)
        if (operation.UsesLeft.Value == 0) {
          errorMessage = JettonLocalResources.NoUsesLeftError;
          Log.DebugFormat("No more such operations with Card {0} available", card.Track);
          return false;
        }
        
      // Without MaxLimit any sum passes, and maxLimit keeps the caller's value.
      if (!operation.MaxLimit.HasValue) {
        errorMessage = string.Empty;
        Log.InfoFormat("No limit for card {0}. Everything is OK.", card.Track);
        return true;
      }

      maxLimit = operation.MaxLimit.Value;
      errorMessage = string.Empty;
      Log.InfoFormat("Limit for Card {0} is {1}. Requestto pay {2}", card.Track, maxLimit, sumToPay);
      // Example: with a limit of 1000 and a sum of 1200 this returns false with an empty message,
      // so the caller shows 1000. A sum equal to the limit passes.
      return maxLimit >= sumToPay;
    }

    protected override JettonCardTransaction CreateTransaction(CardTransactionType type, Guid sessionId) {
      // The transaction records Sum, the current Card and local time.
      return new JettonCardTransaction(DateTime.Now, NonCashType.PaymentSystem, type, sessionId, Sum, Card);
    }

    protected override void PerformTransaction(IBaseOrderBuilder orderBuilder, ILockedObjectsToken token, ICafeSession cafeSession, IUser cashier,
      Action<string> changeProgressBarMessage = null) {
      // The cheque is built before the try so the finally stores it in Cheque even when the
      // payment throws.
      JettonCheque cheque = new JettonCheque(
        Transaction.Id,
        NonCashType.ChecksNumber,
        NonCashType.PrintErrorMessages,
        BraratroCardChequeTypes.Payment,
        cafeSession.CashRegister
      );
      try {
        var cardExternalId = CardHelper.CardExternalId(Card);
        var additionalOperationsData = BuildAdditionalOperationData(orderBuilder).ToList();
        Log.InfoFormat("Additional Operations Count: {0}", additionalOperationsData.Count);

        var hasAdditionalOperations = additionalOperationsData.Count != 0;
        // Additional operations are allowed only when this is the sole payment item and the order
        // has no prepay items. Otherwise the payment is refused before the card is charged.
        if (hasAdditionalOperations && (orderBuilder.GetPaymentItems().Count() > 1 || orderBuilder.GetPrepayItems().Any())) {
          throw new BrarovoException(string.Format(JettonLocalResources.CategoriesAndCombinablePaymentErrorFormat, Type.Name));
        }

        // The service prints the cheque itself only when there are no additional operations.
        // Otherwise printing waits until their rows are merged.
        JettonPluginContext.Service.Pay(
            NonCashType.Id.ToString(),
            Transaction.Id,
            cardExternalId,
            NonCashType.HasNominal ? NonCashType.Nominal : Sum,
            Transaction,
            cheque,
            printCheque: !hasAdditionalOperations,
            order: orderBuilder);


        if (hasAdditionalOperations) {
            // A fresh list keeps only this payment's successful operation ids.
            AdditionalOperationsId = new List<Guid>();
            ExtendedPaymentOperations(additionalOperationsData, cardExternalId, cheque, orderBuilder);
            cheque.PrintAndWait(orderBuilder);
        }
      } finally {
        Cheque = cheque;
      }
    }

    /// <summary>
    /// Yields pairs of operation id and value, evaluated lazily. Extended operations get 0, sum
    /// operations get the category's net cost and count operations get the total amount. The single
    /// ToList in PerformTransaction is where the Prepay exception surfaces.
    /// </summary>
    private IEnumerable<Pair<string, decimal>> BuildAdditionalOperationData(IBaseOrder order) {
      if (!JettonConfig.Instance.EnableCategoryMapping)
        yield break;

      // SingleOrDefault throws if more than one mapping carries this payment type's Id.
      var paymentTypeMapping = JettonConfig.Instance.PaymentTypeAndCategoryMapping.SingleOrDefault(i => i.Id == NonCashType.Id);

      if (paymentTypeMapping == null) {
        yield break;
      }

      if (Prepay)
        throw new BrarovoException(string.Format(JettonLocalResources.CategoriesAndCombinablePaymentErrorFormat, Type.Name));

      // Blank extended operation ids are skipped.
      foreach (var o in paymentTypeMapping.ExtendedOperations.Where(o => !o.IsNullOrWhiteSpace())) {
        yield return new Pair<string, decimal>(o, 0m);
      }

      var orderEntries = order.Items.WithIncludedChildren().ToList();

      var orderPrices = ServiceFactory.Instance.PriceList.GetFixedOrderPrices(order);

      foreach (var category in paymentTypeMapping.CategoryMapping) {

        // Categories with neither operation id configured are skipped before any order items are
        // scanned.
        if (category.CountCategoryOperationId.IsNullOrEmpty() && category.SumCategoryOperationId.IsNullOrEmpty())
          continue;

        // Child entries are included; entries without a category never match.
        var items = orderEntries.Where(p => p.Category != null && p.Category.Id == category.Id).ToList();

        if (items.Count == 0)
          continue;

        if (!category.SumCategoryOperationId.IsNullOrEmpty()) {
          // Per item: fixed cost minus the fixed discount plus the excluded VAT sum. E.g. cost
          // 200, discount 20 and VAT 0 give 180; two such items give 360.
          var sum = items.Sum(i => orderPrices[i].Cost -
                 order.Discounts.FixedAppliedDiscounts.GetDiscountSumFor(i) +
                 ServiceFactory.Instance.Orders.GetExcludedVatSumForOrderEntry(i, order, order.Discounts.FixedAppliedDiscounts, orderPrices));
          // Zero totals are not sent as operations, for sums and counts alike.
          if (sum != decimal.Zero)
            yield return new Pair<string, decimal>(category.SumCategoryOperationId, sum);
        }


        if (!category.CountCategoryOperationId.IsNullOrEmpty()) {
          var count = items.Sum(i => i.Amount);
          if (count != decimal.Zero)
            yield return new Pair<string, decimal>(category.CountCategoryOperationId, count);
        }
      }
    }
    /// <summary>
    /// Each operation gets a new Guid. A JettonException is logged and skipped, so later operations
    /// still run and the failed one is not recorded for cancellation; other exceptions propagate.
    /// </summary>
    private void ExtendedPaymentOperations(IEnumerable<Pair<string, decimal>> operationsData, string cardExternalId, JettonCheque cheque, IBaseOrder order) {
      // One scratch cheque is passed to every operation call, and its rows are merged into the
      // payment cheque after each success.
      var tempCheque = new JettonCheque();
      foreach (var item in operationsData) {
        var operationId = GuidGenerator.Next();
        try {
          JettonPluginContext.Service.CategoryOperation(item.First, operationId, cardExternalId, item.Second, tempCheque, order);
          AdditionalOperationsId.Add(operationId);
          ProcessChequeInfo(cheque, tempCheque.ChequeRows);

        } catch (JettonException ex) {
          Log.Warn(ex.Message);
        }
      }
    }

    /// <summary>
    /// Обработка информации о данных чека braratroCard
    /// </summary>
    /// <param name="cheque">Чек</param>
    /// <param name="chequeRows">Информация для добавления в чек</param>
    private void ProcessChequeInfo(JettonCheque cheque, IEnumerable<BraratroCardRow> chequeRows) {
      // Rows are replaced by name: every existing row with the same Name is removed before the new
      // row is added, so one row per name remains with the latest value.
      foreach (var row in chequeRows) {
        cheque.ChequeRows.RemoveAll( r => r.Name == row.Name);
        cheque.ChequeRows.Add(row);
      }
    }

    protected override void PerformCancelTransaction(IBaseOrder order, JettonCardTransaction cancelTransaction, ICafeSession cafeSession, IUser cashier,
      Action<string> changeProgressBarMessage = null) {
      // The void cheque uses the original Transaction.Id, and the main transaction is voided
      // before any category operations.
      var cheque = new JettonCheque(Transaction.Id, NonCashType.ChecksNumber, NonCashType.PrintErrorMessages, BraratroCardChequeTypes.Void, cafeSession.CashRegister);
      try {
        var cardExternalId = CardHelper.CardExternalId(Card);
        JettonPluginContext.Service.VoidTransaction(cardExternalId, Transaction, cheque, order);
        // Category operations are reversed only when ids were recorded; their output goes to a
        // scratch cheque, not to the void cheque.
        if (AdditionalOperationsId != null) {
          var tempCheque = new JettonCheque();
          AdditionalOperationsId.ForEach(id => JettonPluginContext.Service.CategoryOperationCancel(tempCheque, cardExternalId, id, order));
        }
      } finally {
        Cheque = cheque;
      }
    }

    /// <summary>
    /// Storno takes the same steps as cancel: void the main transaction, then cancel each recorded
    /// category operation.
    /// </summary>
    protected override void PerformStorningTransaction(IBaseOrder order, JettonCardTransaction stornoTransaction, ICafeSession cafeSession, IUser cashier,
      Action<string> changeProgressBarMessage = null) {
      var cheque = new JettonCheque(Transaction.Id, NonCashType.ChecksNumber, NonCashType.PrintErrorMessages, BraratroCardChequeTypes.Void, cafeSession.CashRegister);
      try {
        var cardExternalId = CardHelper.CardExternalId(Card);
        JettonPluginContext.Service.VoidTransaction(cardExternalId, Transaction, cheque, order);
        if (AdditionalOperationsId != null) {
          var tempCheque = new JettonCheque();
          AdditionalOperationsId.ForEach(id => JettonPluginContext.Service.CategoryOperationCancel(tempCheque, cardExternalId, id, order));
        }
      } finally {
        Cheque = cheque;
      }
    }

    /// <summary>
    /// After base validation, service items carrying activation or replenishment data make the
    /// order unpayable with this payment type; the first such item found throws.
    /// </summary>
    public override void ValidateOrder(IBaseOrder order) {
      base.ValidateOrder(order);

      foreach (var item in order.Items.OfType<IServiceOrderItem>()) {
        if (item.Data is OrderItems.JettonActivationData) {
          throw new ValidationException(JettonLocalResources.ErrorCannotActivateSelf);
        }
        if (item.Data is OrderItems.JettonReplenishmentData) {
          throw new ValidationException(JettonLocalResources.ErrorCannotReplenishSelf);
        }
      }
    }

    public override void CompleteOrderTransaction(IOrderPaymentTransaction orderPaymentTransaction) {
      // The cast requires a CardOrderTransaction. The card number comes from the stored card
      // field, and the owner company from the front properties.
      var transaction = (CardOrderTransaction)orderPaymentTransaction;
      transaction.CardNumber = card.ExternalId;
      transaction.CardTypeName = "braratroCard";
      transaction.CardOwnerCompany = FrontCorporatedProperties.Instance.CompanyName;
    }


    /// <summary>
    /// Получить чек операции по карте.
    /// </summary>
    /// <returns>Чек операции по карте. Либо <c>null</c>, если он не существует.</returns>
    public JettonCheque GetCheque() {
      // The as-cast yields null when Cheque is unset or is not a JettonCheque.
      return Cheque as JettonCheque;
    }
  }

}
