/*
 * Runs the actions of the card payment system's menu page. Each public method checks that the
 * plugin is available and shows a card dialog through JettonViewManager with a validator.
 * Replenishment and activation then lock a new order, add one service item with a fixed price, and
 * pass it to InitCreatedOrder. InitCreatedOrder adds a guest, starts and delivers the item, bills
 * the order and opens the cash page. Void, deactivation, check and guest coming or leaving instead
 * call JettonPluginContext.Service behind a progress bar, with a JettonCheque keyed by an
 * operation id, and show the result in a message box.
 */
namespace Brarovo.CashServer.PaymentSystem.Jetton.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Brarovo.CashServer.EntityBuilders.Orders;
    using Brarovo.CashServer.PaymentSystem.Jetton.Cards;
    using Brarovo.CashServer.PaymentSystem.Jetton.Cheques;
    using Brarovo.CashServer.PaymentSystem.Jetton.OrderItems;
    using Brarovo.CashServer.PaymentSystem.Jetton.Exceptions;
    using Brarovo.CashServer.PaymentSystem.Jetton.UI.Validators;
    using Brarovo.CashServer.Services;
    using Brarovo.CashServer.Services.Data;
    using Brarovo.CashServer.Services.Data.LockInfo;
    using Brarovo.CashServer.Services.Data.Orders;
    using Brarovo.CashServer.Services.EntityBuilders.Orders;
    using Brarovo.CashServer.Services.Extensions;
    using Brarovo.Data;
    using Brarovo.CashServer.Data;

    /// <summary>
    /// Контроллер для страницы меню для платежной системы Jetton
    /// </summary>
    public sealed class JettonPageController : Front.Controllers.Core.Controller
    {
        public void ReplenishCardDialog()
        {
            // Both checks show their own message when they fail, so the method only returns. The
            // || operator short-circuits, so the order availability check runs only when the
            // plugin is available.
            if (!JettonPluginContext.CheckAvailabilityAndShowMessage() || !JettonPluginContext.CheckOrderAvailabilityMessage())
            {
                return;
            }

            // Only replenishment shows the sum field, because the entered Sum becomes the item's
            // fixed price below.
            CardDialogModel model = new CardDialogModel(Front.Localization.Resources.JettonLocalResources.DialogTitleReplenishment) { IsSumVisibile = true };
            // Both validators must accept the dialog input: the default card validation and a
            // check specific to replenishment.
            CompositeDialogValidator validator = new CompositeDialogValidator
            {
                Validators = new List<DialogValidator>
                {
                    JettonPluginContext.DefaultCardDialogValidator,
                    new CardDialogReplenishmentValidator()
                }
            };

            // The order is created only if the dialog was confirmed and the validator accepted the
            // input.
            if (JettonViewManager.Instance.ShowOkCancelDialog(model, validator))
            {
                var currentUser = Services.Users.ActiveSession.User;
                JettonCard card = new JettonCard(CardHelper.CardExternalId(model.Card));
                var product = JettonPluginContext.PaymentSystem.ReplenishProduct;
                // The holder is disposed on every exit from this block, including the early return
                // when the lock fails and the return after a billing error.
                using (var orderHolder = ServiceFactory.Instance.Orders.GetNewOrder(currentUser, Services.Orders.TryGetDefaultOrderType()))
                {
                    // If the new order could not be locked, nothing is added and the action ends
                    // without a message.
                    if (!orderHolder.IsSuccessLock)
                    {
                        return;
                    }

                    // The replenishment data carries the card into the order item, which is built
                    // with the payment system passed alongside it.
                    var jettonReplenishmentData = new JettonReplenishmentData(card);

                    // A fresh id is generated for the item. It gets an empty read-only container
                    // list, and the two flags are passed as false.
                    var orderItem =
                        new ServiceOrderItemBuilder(
                            Guid.NewGuid(),
                            product,
                            false,
                            false,
                            new List<IContainer>().AsReadOnly(),
                            null,
                            JettonPluginContext.PaymentSystem,
                            jettonReplenishmentData);

                    // The item is one unit at the entered sum. For example, a sum of 500 gives a
                    // single item priced 500, whatever the product's own price.
                    orderItem.Amount = 1m;
                    orderItem.FixedPrice = model.Sum;
                    // Each item gets new sale and cooking event ids, so the events of separate
                    // operations are never shared.
                    orderItem.ItemSaleEventId = Guid.NewGuid();
                    orderItem.ItemCookingEventId = Guid.NewGuid();
                    orderItem.Category = product.Category;

                    // The lock token is passed down so that billing in InitCreatedOrder runs under
                    // the same locked objects.
                    InitCreatedOrder(orderItem, orderHolder.Target, currentUser, orderHolder.LockedObjects);
                }
            }
        }

        public void ActivateCardDialog()
        {
            if (!JettonPluginContext.CheckAvailabilityAndShowMessage() || !JettonPluginContext.CheckOrderAvailabilityMessage())
            {
                return;
            }

            CardDialogModel model = new CardDialogModel(Front.Localization.Resources.JettonLocalResources.DialogTitleActivation);
            if (JettonViewManager.Instance.ShowOkCancelDialog(
                model,
                JettonPluginContext.DefaultCardDialogValidator))
            {
                JettonCard card = new JettonCard(CardHelper.CardExternalId(model.Card));
                // The products are sorted by name with a case-sensitive comparer for the current
                // UI culture, so the chooser lists them in that language's order.
                var sortedProducts = JettonPluginContext.PaymentSystem.ActivationProducts.OrderBy(
                    p => p.Name,
                    StringComparer.Create(Thread.CurrentThread.CurrentUICulture, false));
                // With more than one activation product the user picks one. Otherwise Single is
                // used, which requires the list to hold exactly one product.
                var product = JettonPluginContext.PaymentSystem.ActivationProducts.Count > 1 ?
                    ViewManager.ShowChooserPopup(sortedProducts, Front.Localization.Resources.PaymentSystemLocalResources.ChooseActivationProduct).GetValueOrDefault() :
                    JettonPluginContext.PaymentSystem.ActivationProducts.Single();
                // If no product comes back from the chooser, the activation ends before any order
                // is created.
                if (product == null)
                {
                    return;
                }

                var currentUser = Services.Users.ActiveSession.User;
                using (var orderHolder = ServiceFactory.Instance.Orders.GetNewOrder(currentUser, Services.Orders.TryGetDefaultOrderType()))
                {
                    if (!orderHolder.IsSuccessLock)
                    {
                        return;
                    }

                    var jettonActivationData = new JettonActivationData(card);

                    var orderItem =
                        new ServiceOrderItemBuilder(
                            Guid.NewGuid(),
                            product,
                            false,
                            false,
                            new List<IContainer>().AsReadOnly(),
                            null,
                            JettonPluginContext.PaymentSystem,
                            jettonActivationData);

                    orderItem.Amount = 1m;
                    // Unlike replenishment, the price comes from the product's sale price and not
                    // from user input.
                    orderItem.FixedPrice = product.SalePrice;
                    orderItem.ItemSaleEventId = Guid.NewGuid();
                    orderItem.ItemCookingEventId = Guid.NewGuid();
                    orderItem.Category = product.Category;

                    InitCreatedOrder(orderItem, orderHolder.Target, currentUser, orderHolder.LockedObjects);
                }
            }
        }

        public void VoidTransactionDialog()
        {
            if (!JettonPluginContext.CheckAvailabilityAndShowMessage() || !JettonPluginContext.CheckOrderAvailabilityMessage())
            {
                return;
            }

            CompositeDialogValidator validator = new CompositeDialogValidator
            {
                Validators = new List<DialogValidator>
                {
                    JettonPluginContext.DefaultCardDialogValidator,
                    new CardDialogOperationGuidValidator()
                }
            };
            // Only void shows the operation code field. The entered code is turned into the
            // operation id below.
            CardDialogModel model = new CardDialogModel(Front.Localization.Resources.JettonLocalResources.DialogTitleVoidTransaction) { IsOperationCodeVisibile = true };
            if (JettonViewManager.Instance.ShowOkCancelDialog(model, validator))
            {
                Guid operationId = GuidHelper.CreateGuid(model.OperationCode);
                // The operation code must match a locally stored card transaction, and only the
                // first match is used.
                var transaction = LocalTransactionManager.Instance.GetTransactions<JettonCardTransaction>(t => t.Id == operationId).FirstOrDefault();
                if (transaction != null)
                {
                    // The cheque reuses the original operation id instead of a new one, so the
                    // void refers to the transaction being cancelled.
                    JettonCheque cheque = new JettonCheque(operationId, JettonConfig.Instance.ChequeAmount, JettonConfig.Instance.PrintErrors, BraratroCardChequeTypes.Void);
                    try
                    {
                        // If the service throws a JettonException, the success message is skipped
                        // and the exception text is shown instead.
                        ViewManager.ExecuteWithProgressBar(
                            () => JettonPluginContext.Service.VoidTransaction(
                                CardHelper.CardExternalId(model.Card),
                                transaction,
                                cheque, null), Front.Localization.Resources.JettonLocalResources.ProcessVoidTransaction);
                        ViewManager.MessageBox.ShowOk(Front.Localization.Resources.JettonLocalResources.InfoOperationCancelled, "braratroCard");
                    }
                    catch (JettonException exc)
                    {
                        ViewManager.MessageBox.ShowError(exc.Message);
                    }
                }
                else
                {
                    // When no local transaction has this id, the user sees an error and the id is
                    // written to the log.
                    ViewManager.MessageBox.ShowError(Front.Localization.Resources.JettonLocalResources.UnableToFindOperationMessage);
                    Log.Error("Can't find JetonCardTransaction with id:" + operationId);
                }
            }
        }

        public void DeactivateCardDialog()
        {
            if (!JettonPluginContext.CheckAvailabilityAndShowMessage() || !JettonPluginContext.CheckOrderAvailabilityMessage())
            {
                return;
            }

            CardDialogModel model = new CardDialogModel(Front.Localization.Resources.JettonLocalResources.DialogTitleDeactivation);
            if (JettonViewManager.Instance.ShowOkCancelDialog(
                model,
                JettonPluginContext.DefaultCardDialogValidator))
            {
                // Deactivation is a new operation, so it gets a fresh id that both the service
                // call and its cheque use.
                var operationId = Guid.NewGuid();
                JettonCardTransaction transaction = new JettonCardTransaction();
                JettonCheque cheque = new JettonCheque(
                    operationId,
                    JettonConfig.Instance.ChequeAmount,
                    JettonConfig.Instance.PrintErrors,
                    BraratroCardChequeTypes.Deactivation);
                try
                {
                    ViewManager.ExecuteWithProgressBar(
                        () => JettonPluginContext.Service.Deactivate(
                            operationId,
                            CardHelper.CardExternalId(model.Card),
                            0m,
                            transaction,
                            cheque, null),
                        Front.Localization.Resources.JettonLocalResources.ProcessDeactivation);
                    ViewManager.MessageBox.ShowOk(Front.Localization.Resources.JettonLocalResources.InfoCardDeactivated, "braratroCard");
                }
                catch (JettonException exc)
                {
                    ViewManager.MessageBox.ShowError(exc.Message);
                }
            }
        }

        public void CheckCardDialog()
        {
            // Unlike the operations that create or affect orders, only plugin availability is
            // checked here.
            if (!JettonPluginContext.CheckAvailabilityAndShowMessage())
            {
                return;
            }

            CardDialogModel model = new CardDialogModel(Front.Localization.Resources.JettonLocalResources.DialogTitleCheck);

            if (JettonViewManager.Instance.ShowOkCancelDialog(
                model,
                JettonPluginContext.DefaultCardDialogValidator))
            {
                var operationId = Guid.NewGuid();
                JettonCheque cheque = new JettonCheque(operationId, JettonConfig.Instance.ChequeAmount, JettonConfig.Instance.PrintErrors, BraratroCardChequeTypes.Check);
                try
                {
                    ViewManager.ExecuteWithProgressBar(
                        () => JettonPluginContext.Service.Check(operationId, CardHelper.CardExternalId(model.Card), cheque, null),
                        Front.Localization.Resources.JettonLocalResources.ProcessCheck);
                    ViewManager.MessageBox.ShowOk(Front.Localization.Resources.JettonLocalResources.InfoCheckProcessed, "braratroCard");
                }
                catch (JettonException exc)
                {
                    ViewManager.MessageBox.ShowError(exc.Message);
                }
            }
        }

        /// <summary>
        /// Fills a newly locked order with one guest and the given item, marks the item as started
        /// and delivered, bills the order and opens the cash page for payment. The caller must keep
        /// the lock token valid for the whole call.
        /// </summary>
        private static void InitCreatedOrder(
            IServiceOrderItemBuilder orderItem,
            IBaseOrderBuilder orderBuilder,
            IUser currentUser,
            ILockedObjectsToken token)
        {
            // A guest with an empty name is added first, because the item is attached to the first
            // guest below.
            Services.Orders.AddGuest(orderBuilder, string.Empty);
            
            // The cooking place type comes from the item's dish. The main and additional cooking
            // places are then resolved from it for the order's restaurant section.
            var cookingPlaceType = orderItem.Dish.GetCookingPlaceType();
            orderItem.CookingPlaceType = cookingPlaceType;
            (orderItem.CookingPlace, orderItem.AdditionalCookingPlaces) = cookingPlaceType.GetCookingPlace(orderBuilder.RestaurantSection, orderItem.Dish);
            
            // Guests[0] is expected to be the guest just added to this new order.
            orderItem.GuestId = orderBuilder.Guests[0].Id;
            Services.Orders.AddItem(orderBuilder, orderItem);

            // One timestamp is used for both cooking start and delivery, so the item counts as
            // started and delivered at the same moment, in serve group 0.
            var time = DateTime.Now;
            orderItem.CookingStartTime = time;
            orderItem.ServeGroupNumber = 0;
            Services.Orders.SetCookingStarted(orderItem, time, false);
            Services.Orders.SetDeliverTime(orderItem, time, false);

            try
            {
                // A BillOperationException is shown to the user and ends the method, so navigation
                // to the cash page happens only after a successful bill.
                Services.Orders.Bill(orderBuilder, currentUser, ViewManager.BackgroundRunner, token);
            }
            catch (Services.Exceptions.BillOperationException exc)
            {
                ViewManager.MessageBox.ShowError(exc.Message);
                return;
            }
            // The front models are refreshed before the order is read back as a front entity by
            // its builder id.
            Front.Model.ModelFactoryBase.Instance.UpdateOrders();
            var order = Services.FrontEntities.Get<IBaseOrderEntity>(orderBuilder.Id);
            var taxSystems = Services.Orders.GetOrderTaxationSystems(orderBuilder);
            // The payment split uses the default cash register. It passes a tax system only when
            // the order has exactly one, and null when it has none or several.
            ViewManager.TryNavigateToCashPage(new OrdersPaymentInfo(order, new OrderSplitInfo(ServiceFactory.Instance.LocalDevices.DefaultCashRegister, taxSystems.Count == 1 ? taxSystems.Single() : null, false)));
        }

        /// <summary> Обработка нажатия кнопки гость пришел </summary>
        public void GuestCameDialog()
        {
            if (!JettonPluginContext.CheckAvailabilityAndShowMessage())
            {
                return;
            }

            // Guest coming and leaving need only plugin availability and a valid card. The string
            // returned by the service is shown as it is.
            CardDialogModel model = new CardDialogModel(Front.Localization.Resources.JettonLocalResources.DialogTitleComing);
            if (!JettonViewManager.Instance.ShowOkCancelDialog(model, JettonPluginContext.DefaultCardDialogValidator))
            {
                return;
            }

            // The entered card becomes a JettonCard, which is converted back to an external id for
            // the service call.
            JettonCard card = new JettonCard(CardHelper.CardExternalId(model.Card));
            Guid operationId = Guid.NewGuid();
            JettonCardTransaction transaction = new JettonCardTransaction();
            // This cheque uses the Check type and passes false instead of the configured
            // PrintErrors value.
            JettonCheque cheque = new JettonCheque(operationId, JettonConfig.Instance.ChequeAmount, false, BraratroCardChequeTypes.Check);
            // Exceptions from this call are not caught in this method, so they reach the caller of
            // the dialog.
            var result = ViewManager.ExecuteWithProgressBar(
                () => JettonPluginContext.Service.GuestComing(
                    operationId,
                    CardHelper.CardExternalId(card),
                    transaction,
                    cheque, null),
                Front.Localization.Resources.JettonLocalResources.ProcessGuestComing);

            ViewManager.MessageBox.ShowOk(result, "braratroCard");
        }

        /// <summary> Обработка нажатия кнопки гость ушел </summary>
        public void GuestLeftDialog()
        {
            if (!JettonPluginContext.CheckAvailabilityAndShowMessage())
            {
                return;
            }

            CardDialogModel model = new CardDialogModel(Front.Localization.Resources.JettonLocalResources.DialogTitleLeaving);
            if (!JettonViewManager.Instance.ShowOkCancelDialog(model, JettonPluginContext.DefaultCardDialogValidator))
            {
                return;
            }

            JettonCard card = new JettonCard(CardHelper.CardExternalId(model.Card));
            Guid operationId = Guid.NewGuid();
            JettonCardTransaction transaction = new JettonCardTransaction();
            // As with guest coming, the cheque is of the Check type and passes false for printing
            // errors.
            JettonCheque cheque = new JettonCheque(operationId, JettonConfig.Instance.ChequeAmount, false, BraratroCardChequeTypes.Check);
            var result = ViewManager.ExecuteWithProgressBar(
                () => JettonPluginContext.Service.GuestLeaving(
                    operationId,
                    CardHelper.CardExternalId(card),
                    transaction,
                    cheque, null),
                Front.Localization.Resources.JettonLocalResources.ProcessGuestLeaving);

            ViewManager.MessageBox.ShowOk(result, "braratroCard");
        }

        public void UpdateCategoryConfig()
        {
            // The payment type to category mapping is read again from the current config, and the
            // user is then told it was updated.
            JettonPluginContext.InitOrUpdateCategoryMapping(JettonConfig.Instance.PaymentTypeAndCategoryMapping);
            ViewManager.MessageBox.ShowOk(Front.Localization.Resources.JettonLocalResources.CategoryConfigUpdated, "braratroCard");
        }
    }
}
