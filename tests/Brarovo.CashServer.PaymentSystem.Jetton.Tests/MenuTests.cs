/*
 * Tests the card operations behind the braratroCard settings page by calling
 * JettonPluginContext.Service and the fixture host directly. The operations covered are paid
 * activation or replenishment orders, voiding a transaction, deactivation, balance checks, and
 * guests coming and leaving. Each test adds its own card to the shared fixture's store and reads
 * balances back through HostFixture.Balance. A test that changes JettonConfig.Instance sets it
 * back in finally, because later tests in the collection share that instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Presentation;
using Brarovo.Card.Service;
using Brarovo.CashServer.EntityBuilders.Orders;
using Brarovo.CashServer.PaymentSystem.Jetton.Cards;
using Brarovo.CashServer.PaymentSystem.Jetton.Cheques;
using Brarovo.CashServer.PaymentSystem.Jetton.OrderItems;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.EntityBuilders.Orders;
using Brarovo.Front.Localization.Resources;
using Xunit;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Tests
{
    /// <summary>The work behind the buttons of the braratroCard settings page (their WPF dialogs are not run here).</summary>
    [Collection("jetton")]
    public sealed class MenuTests
    {
        private readonly HostFixture fixture;

        public MenuTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The cheque takes its copy count and print-errors flag from the current config.
        /// CheckPrintsTheBalancesOfTheCard expects ChequeAmount printouts from one Check.
        /// </summary>
        private static JettonCheque NewCheque(BraratroCardChequeTypes type) => new JettonCheque(Guid.NewGuid(), JettonConfig.Instance.ChequeAmount, JettonConfig.Instance.PrintErrors, type);

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PaidActivationOrReplenishmentOrderRunsItsCardOperation(bool activation)
        {
            // An activation test starts from an inactive card and a replenishment test from an
            // active one; both cards hold 1000.
            var card = fixture.AddCard(1000m, activation ? ActivityStatus.Inactive : ActivityStatus.Active);
            // Single requires exactly one activation product to be configured.
            var product = activation ? fixture.Host.PaymentSystem.ActivationProducts.Single() : fixture.Host.PaymentSystem.ReplenishProduct;
            JettonOrderItemData data = activation ? (JettonOrderItemData)new JettonActivationData(new JettonCard(card.Track)) : new JettonReplenishmentData(new JettonCard(card.Track));
            var item = new ServiceOrderItemBuilder(Guid.NewGuid(), product, false, false, new List<IContainer>().AsReadOnly(), null, fixture.Host.PaymentSystem, data) { Amount = 1m, FixedPrice = 250m };
            var order = fixture.Host.NewOrder();
            order.AddItem(item);
            // A 250 card payment for this order must be refused by ValidateOrder, because the
            // order's own card operation cannot be paid with the card.
            var paymentItem = (JettonPaymentItem)fixture.Host.PaymentType.CreatePaymentItem(250m);
            Assert.Equal(activation ? JettonLocalResources.ErrorCannotActivateSelf : JettonLocalResources.ErrorCannotReplenishSelf,
                Assert.Throws<ValidationException>(() => paymentItem.ValidateOrder(order)).Message);

            // Marking the order paid runs the operation. Activation makes the card active and
            // leaves 1000. Replenishment adds the fixed price: 1000 + 250 = 1250.
            fixture.Host.OrderPaid(order);

            Assert.Equal(ActivityStatus.Active, card.State);
            Assert.Equal(activation ? 1000m : 1250m, HostFixture.Balance(card));
            Assert.StartsWith("OP-", data.Transaction.JeTransactionId);
            // The f1 element of the last printed cheque names the operation.
            Assert.Contains(activation ? "Activation" : "Replenishment", (string)fixture.Host.Register.Printed.Last().Element("f1"));
        }

        [Fact]
        public void VoidByCodeUndoesTheTransactionFoundByItsId()
        {
            var card = fixture.AddCard();
            // The 150 payment lowers the balance to 850. Its transaction is then fetched from the
            // local transaction store by id.
            var id = ((JettonPaymentItem)fixture.Host.Pay(fixture.Host.NewOrder(1m), 150m, card.Track)).Transaction.Id;
            var transaction = LocalTransactionManager.Instance.GetTransactions<JettonCardTransaction>(t => t.Id == id).Single();

            JettonPluginContext.Service.VoidTransaction(card.Track, transaction, NewCheque(BraratroCardChequeTypes.Void), null);

            // The void puts back the 150, returning the balance to 1000. A second void of the same
            // transaction must throw.
            Assert.Equal(1000m, HostFixture.Balance(card));
            Assert.Throws<Exceptions.JettonException>(() => JettonPluginContext.Service.VoidTransaction(card.Track, transaction, NewCheque(BraratroCardChequeTypes.Void), null));
        }

        [Fact]
        public void DeactivateMakesTheCardInactive()
        {
            var card = fixture.AddCard();

            // Deactivation is run with an amount of 0 and a fresh transaction object.
            JettonPluginContext.Service.Deactivate(Guid.NewGuid(), card.Track, 0m, new JettonCardTransaction(), NewCheque(BraratroCardChequeTypes.Deactivation), null);

            Assert.Equal(ActivityStatus.Inactive, card.State);
        }

        [Fact]
        public void CheckPrintsTheBalancesOfTheCard()
        {
            var card = fixture.AddCard(640m);
            var cheque = NewCheque(BraratroCardChequeTypes.Check);
            var printed = fixture.Host.Register.Printed.Count;

            JettonPluginContext.Service.Check(Guid.NewGuid(), card.Track, cheque, null);

            // The payment service is named in HostFixture.AddCard, and the cheque row with that
            // name must carry the card's balance of 640.
            Assert.Equal(640m, cheque.ChequeRows.Single(r => r.Name == "Депозит").Value);
            Assert.Equal(printed + JettonConfig.Instance.ChequeAmount, fixture.Host.Register.Printed.Count);
        }

        [Fact]
        public void GuestComingAndLeavingAnswerWithTheVisitsLeft()
        {
            // The payment service has no balance. The visit service allows 5 uses and the check
            // service records leaving.
            var card = fixture.AddCard(null, ActivityStatus.Active, null,
                new ServiceRecord { External = "visit", Name = "Посещения", Kind = ServiceKind.Visit, UsesLeft = 5m },
                new ServiceRecord { External = "visit_left", Name = "Уход", Kind = ServiceKind.Check });
            // These ids point the guest coming and leaving actions at the two extra services.
            JettonConfig.Instance.GuestCameServiceId = "visit";
            JettonConfig.Instance.GuestLeftServiceId = "visit_left";
            var service = JettonPluginContext.Service;
            try
            {
                // Coming consumes one visit (5 → 4). Leaving then reports the same 4, so it does
                // not consume a visit.
                Assert.Equal(string.Format(JettonLocalResources.GuestCameSuccessfullWithVisitsCount, 4m),
                    service.GuestComing(Guid.NewGuid(), card.Track, new JettonCardTransaction(), NewCheque(BraratroCardChequeTypes.Check), null));
                Assert.Equal(string.Format(JettonLocalResources.GuestLeftSuccessfullWithVisitsCount, 4m),
                    service.GuestLeaving(Guid.NewGuid(), card.Track, new JettonCardTransaction(), NewCheque(BraratroCardChequeTypes.Check), null));
                // A card without the visit service gives an answer text naming the missing id
                // instead of throwing.
                Assert.Equal("Услуга не найдена: visit",
                    service.GuestComing(Guid.NewGuid(), fixture.AddCard().Track, new JettonCardTransaction(), NewCheque(BraratroCardChequeTypes.Check), null));
            }
            finally
            {
                JettonConfig.Instance.GuestCameServiceId = null;
                JettonConfig.Instance.GuestLeftServiceId = null;
            }
        }
    }
}
