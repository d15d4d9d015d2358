/*
 * Tests card payments made through the fixture host. It covers a successful debit that stores its
 * transaction and prints a cheque, refusals before any charge, an offline card service, cancel and
 * storno with category operations, and the bonus offered on a card slide. Each test adds its own
 * card and reads balances from the shared store. Any JettonConfig.Instance flag or mapping a test
 * sets is cleared in finally right after the payment, before the assertions run, so a failing
 * check cannot leave it set for the rest of the collection.
 */
using System;
using System.Linq;
using Brarovo.Card.Presentation;
using Brarovo.Card.Service;
using Brarovo.CashServer.PaymentSystem.Jetton.Cards;
using Brarovo.CashServer.PaymentSystem.Jetton.Exceptions;
using Brarovo.CashServer.PaymentSystem.Jetton.Settings;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data.Orders;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.Currency;
using Brarovo.Front.Controllers;
using Brarovo.Front.Localization.Resources;
using Xunit;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Tests
{
    [Collection("jetton")]
    public sealed class PaymentTests
    {
        private readonly HostFixture fixture;

        public PaymentTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PayByCardDebitsTheCardSavesTheTransactionAndPrintsTheCheque(bool transactional)
        {
            var card = fixture.AddCard();
            var printed = fixture.Host.Register.Printed.Count;
            // Both values of TransactionRequired must give the same outcome; the flag is reset
            // before the assertions so a failure leaves it false.
            JettonConfig.Instance.TransactionRequired = transactional;
            JettonPaymentItem item;
            try
            {
                item = (JettonPaymentItem)fixture.Host.Pay(fixture.Host.NewOrder(2m), 300m, card.Track);
            }
            finally
            {
                JettonConfig.Instance.TransactionRequired = false;
            }

            Assert.Equal(PaymentItemStatus.Processed, item.Status);
            // 1000 - 300 = 700.
            Assert.Equal(700m, HostFixture.Balance(card));
            var transaction = LocalTransactionManager.Instance.GetTransactions<JettonCardTransaction>(t => t.Id == item.Transaction.Id).Single();
            Assert.StartsWith("OP-", transaction.JeTransactionId);
            // The printed cheque carries the same operation id as the stored transaction.
            Assert.Equal(transaction.JeTransactionId, item.GetCheque().OperationId);
            Assert.Equal(printed + 1, fixture.Host.Register.Printed.Count);
        }

        [Theory]
        [InlineData("inactive card")]
        [InlineData("limit too low")]
        [InlineData("no uses left")]
        public void PaymentIsRefusedBeforeTheServiceIsCharged(string problem)
        {
            // Each case breaks one condition. A balance of 100 is below the 300 payment, inactive
            // covers the card state, and a uses-left of 0 covers the limit; the other conditions
            // stay valid.
            var card = fixture.AddCard(
                problem == "limit too low" ? 100m : 1000m,
                problem == "inactive card" ? ActivityStatus.Inactive : ActivityStatus.Active,
                problem == "no uses left" ? 0m : (decimal?)null);
            var order = fixture.Host.NewOrder(2m);

            var error = Assert.Throws<JettonException>(() => fixture.Host.Pay(order, 300m, card.Track));

            Assert.Equal(JettonLocalResources.OperationCancelled, error.Message);
            // The refused payment stays on the order with Error status, and the order is saved
            // twice.
            Assert.Equal(PaymentItemStatus.Error, order.Payments.Single().Status);
            Assert.Equal(2, order.SaveCount);
            // The balance is unchanged: 100 for the low-limit card and 1000 for the others.
            Assert.Equal(problem == "limit too low" ? 100m : 1000m, HostFixture.Balance(card));
            // The inactive and no-uses cases show an error message. The low limit shows an
            // ok-style message with the available 100 formatted as money.
            var expected = problem == "inactive card" ? "error: " + JettonLocalResources.CardActivationError
                : problem == "no uses left" ? "error: " + JettonLocalResources.NoUsesLeftError
                : "ok: " + string.Format(JettonLocalResources.BalanceErrorTextOk, CurrencyHelper.MoneyToString(100m));
            Assert.Equal(expected, PluginTests.Screen.Messages.Last());
        }

        [Fact]
        public void PaymentFailsWithTheConnectionErrorWhenTheServiceIsOffline()
        {
            var card = fixture.AddCard();
            // Disposing the card service leaves the fixture's port with nothing listening.
            fixture.Cards.Dispose();
            try
            {
                var error = Assert.Throws<BrarovoException>(() => fixture.Host.Pay(fixture.Host.NewOrder(1m), 150m, card.Track));
                // Only the template text before its first placeholder is compared, because the
                // rest depends on the failure.
                Assert.StartsWith(JettonLocalResources.ConnectionFailedErrorTemplate.Split('{')[0], error.Message);
            }
            finally
            {
                // The service is restarted in finally for the rest of the collection. The next
                // payment proves the restarted service still knows the card.
                fixture.StartCardService();
            }
            Assert.Equal(PaymentItemStatus.Processed, fixture.Host.Pay(fixture.Host.NewOrder(1m), 150m, card.Track).Status);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CancelAndStornoVoidThePaymentAndItsCategoryOperations(bool storno)
        {
            // cat_sum is a credit operation targeting the points service, which starts at 0.
            var card = fixture.AddCard(1000m, ActivityStatus.Active, null,
                new ServiceRecord { External = "cat_sum", Name = "Баллы за напитки", Kind = ServiceKind.Credit, Target = "points" },
                new ServiceRecord { External = "points", Name = "Баллы", Kind = ServiceKind.Debit, Balance = 0m });
            var mapping = new PaymentTypeMapping { Id = fixture.Host.PaymentType.Id };
            // The fixture's category is mapped to cat_sum with an empty count operation, so paying
            // for it is expected to run cat_sum on the sum.
            mapping.CategoryMapping.Add(new ProductCategoryMapping { Id = fixture.Host.Category.Id, SumCategoryOperationId = "cat_sum", CountCategoryOperationId = "" });
            JettonConfig.Instance.EnableCategoryMapping = true;
            JettonConfig.Instance.PaymentTypeAndCategoryMapping.Add(mapping);
            var order = fixture.Host.NewOrder(2m);
            ICardPaymentItem item;
            var printed = fixture.Host.Register.Printed.Count;
            try
            {
                item = fixture.Host.Pay(order, 300m, card.Track);
            }
            finally
            {
                JettonConfig.Instance.EnableCategoryMapping = false;
                JettonConfig.Instance.PaymentTypeAndCategoryMapping.Clear();
            }
            // The 300 paid is credited to points.
            Assert.Equal(300m, HostFixture.Balance(card, "points"));
            // Exactly one cheque is printed during the payment, and it lists the points balance of
            // 300.00.
            var cheque = fixture.Host.Register.Printed.Skip(printed).Single();
            Assert.Contains(cheque.Elements("pair"), p => (string)p.Attribute("left") == "Баллы" && (string)p.Attribute("right") == "300.00");

            var user = ServiceFactory.Instance.Users.ActiveSession.User;
            if (storno)
                item.Storno(order, fixture.Host.Session, user);
            else
                item.Cancel(order, fixture.Host.Session, user);

            // Either undo returns the 300 to the payment service and takes it back from points.
            Assert.Equal(1000m, HostFixture.Balance(card));
            Assert.Equal(0m, HostFixture.Balance(card, "points"));
            Assert.Equal(Cheques.BraratroCardChequeTypes.Void, ((JettonPaymentItem)item).GetCheque().Type);
            Assert.Contains("Void", (string)fixture.Host.Register.Printed.Last().Element("f1"));
        }

        [Fact]
        public void CardSlideOffersTheBonusCappedByTheBonusAccount()
        {
            var card = fixture.AddCard(1000m, ActivityStatus.Active, null,
                new ServiceRecord { External = "bonus_5", Name = "Бонус", Kind = ServiceKind.Debit, Target = "pay_bonus" },
                new ServiceRecord { External = "pay_bonus", Name = "Бонусный счет", Kind = ServiceKind.Debit, Balance = 80m });
            var order = fixture.Host.NewOrder(1m);
            var actions = JettonPluginContext.JettonPaymentActions;
            BaseBonusItem offered = null;
            // The handler keeps the last bonus item raised during the slide. It is attached before
            // subscribing and detached afterwards.
            EventHandler<EventArgs<BaseBonusItem>> handler = (s, e) => offered = e.Value;
            actions.BonusItemAdded += handler;
            actions.SubscribeToCardSlide(order);
            CardProcessor.Instance.Slide(card.Track);
            actions.UnSubscribeToCardSlide();
            actions.BonusItemAdded -= handler;

            var bonus = Assert.IsType<BraratroCardBonus>(offered);
            Assert.Equal("bonus_5", bonus.ServiceId);
            // The bonus limit is 80, the pay_bonus balance.
            Assert.Equal(80m, bonus.MaxLimit);
            // Applying 150 uses at most the 80 available, leaving pay_bonus at 0. Cancel gives the
            // 80 back.
            bonus.Apply(order, 150m);
            Assert.Equal(0m, HostFixture.Balance(card, "pay_bonus"));
            bonus.Cancel();
            Assert.Equal(80m, HostFixture.Balance(card, "pay_bonus"));
        }
    }
}
