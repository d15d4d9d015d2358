/*
 * Tests what the plugin registers when the fixture host starts and what stops working after it is
 * disposed. It also covers the configuration check, the card parsers and card masks, guest
 * balances, the card block added to fiscal cheques, compatible payment types after server entity
 * updates, back-office settings and category mapping. All tests share the fixture's host, card
 * store and JettonConfig.Instance. Anything a test changes is restored in finally, and the
 * start-and-stop test restarts the host with fixture.Start.
 */
using System;
using System.IO;
using System.Linq;
using Brarovo.Card.Service;
using Brarovo.CashServer.PaymentSystem.Jetton.Cards;
using Brarovo.CashServer.PaymentSystem.Jetton.Exceptions;
using Brarovo.CashServer.PaymentSystem.Jetton.OrderItems;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data;
using Brarovo.CashServer.StandIn.Jetton;
using Brarovo.Framework.Data;
using Brarovo.Front.Controllers.Core;
using Brarovo.Front.Localization.Resources;
using Xunit;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Tests
{
    [Collection("jetton")]
    public sealed class PluginTests
    {
        private readonly HostFixture fixture;

        public PluginTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Also used by PaymentTests to read the messages the plugin showed on screen.
        /// </summary>
        internal static Front.Main.MVC.ViewManager Screen => (Front.Main.MVC.ViewManager)Controller.ViewManager;

        [Fact]
        public void StartRegistersThePluginAndStopReleasesIt()
        {
            var services = ServiceFactory.Instance;
            // The card types are sorted before comparing, so the order of registration does not
            // matter.
            Assert.Equal(new[] { "auth", "braratroCard", "jetton", "magnet" }, services.CardParsers.Parsers.Select(p => p.CardType).OrderBy(t => t));
            Assert.IsType<JettonPaymentActions>(services.PaymentActions.Actions.Single());
            Assert.Equal(new[] { typeof(JettonActivationData), typeof(JettonReplenishmentData) }, services.PaymentActions.ProcessedDataTypes.OrderBy(t => t.Name));
            Assert.Same(fixture.Host.Context, services.GuestInfo.Providers.Single());
            Assert.Contains(typeof(JettonPaymentItem), EntitiesRegistryBase.GetTypes());
            Assert.Same(fixture.Host.PaymentSystem, JettonPluginContext.PaymentSystem);
            Assert.Equal(typeof(JettonConfigPageState), Screen.PluginScreens["braratroCard"].Key);
            Assert.NotNull(fixture.Host.PaymentType.ExternalType);

            // A paid order is made before stopping, so the empty cheque result below comes from
            // the stopped plugin and not from a missing payment.
            var order = fixture.Host.NewOrder(1m);
            fixture.Host.Pay(order, 150m, fixture.AddCard().Track);
            fixture.Host.Dispose();
            try
            {
                Assert.Empty(fixture.Host.Notifications.PrintCashCheque(order.Id));
                var added = new NonCashPaymentType(Guid.NewGuid(), "braratroCard 3", fixture.Host.PaymentSystem) { Deleted = true };
                // A deleted payment type is passed through a finished server entity update after
                // the stop and must not appear among the compatible types.
                ServiceFactory.Instance.ServerEntities.Update(added);
                ServerEntitiesUpdateFinished.Raise();
                Assert.DoesNotContain(added, JettonPluginContext.Service.CompatiblePaymentTypes);
            }
            finally
            {
                // Start builds a new JettonHost, so later tests in the collection get a running
                // plugin again.
                fixture.Start();
            }
        }

        [Theory]
        [InlineData("ok")]
        [InlineData("no replenish product")]
        [InlineData("no activation products")]
        [InlineData("zero replenish price")]
        [InlineData("no organization")]
        public void ConfigurationCheckNamesTheFirstProblem(string problem)
        {
            var system = fixture.Host.PaymentSystem;
            // The current replenish product and a copy of the activation list are kept so that
            // finally can restore them.
            var replenish = system.ReplenishProduct;
            var activation = system.ActivationProducts.ToList();
            // The cases are checked in this order. "ok" expects no message, and each other case
            // breaks one setting.
            var expected = problem == "ok" ? null
                : problem == "no replenish product" ? JettonLocalResources.ErrorConfigNoReplenishProduct
                : problem == "no activation products" ? JettonLocalResources.ErrorConfigNoActivationProducts
                : problem == "zero replenish price" ? JettonLocalResources.ErrorConfigZeroReplenishPrice
                : JettonLocalResources.ErrorConfigNoOrganizationId;
            try
            {
                if (problem == "no replenish product") system.ReplenishProduct = null;
                if (problem == "no activation products") system.ActivationProducts.Clear();
                if (problem == "zero replenish price") replenish.SalePrice = 0m;
                if (problem == "no organization") FrontCorporatedProperties.Instance.DepartmentCode = "";

                Assert.Equal(expected, JettonPluginContext.CheckAvailabilityAndGetMessage());
                // ShowMessage returns true only when there is no problem; otherwise it shows the
                // message on screen.
                Assert.Equal(expected == null, JettonPluginContext.CheckAvailabilityAndShowMessage());
                if (expected != null)
                {
                    Assert.Equal("ok: " + expected, Screen.Messages.Last());
                    // While the configuration is broken, a card check is refused with the
                    // configuration error wrapping the same message.
                    var error = Assert.Throws<JettonException>(() => JettonPluginContext.Service.Check(Guid.NewGuid(), "7770001", new Cheques.JettonCheque(), null));
                    Assert.Equal(string.Format(JettonLocalResources.ErrorConfig, expected), error.Message);
                }
            }
            finally
            {
                system.ReplenishProduct = replenish;
                // The price is put back as 100 and the activation list is rebuilt from the copy
                // taken before the change.
                replenish.SalePrice = 100m;
                system.ActivationProducts.Clear();
                system.ActivationProducts.AddRange(activation);
                FrontCorporatedProperties.Instance.DepartmentCode = JettonHost.DepartmentCode;
            }
        }

        [Fact]
        public void CardParsersKnowTracksOfTheMasksAndTheService()
        {
            var track = fixture.AddCard().Track;
            // Gives the sorted card types of every parser that accepts the track.
            Func<string, string[]> parsed = t => ServiceFactory.Instance.CardParsers.Parsers.Where(p => p.Parse(t) != null).Select(p => p.CardType).OrderBy(x => x).ToArray();

            // A card known to the card service is accepted by all four parsers.
            Assert.Equal(new[] { "auth", "braratroCard", "jetton", "magnet" }, parsed(track));
            Assert.Equal("Гость", ((BraratroCard)new BraratroCardAuthorizedParser().Parse(track)).Owner);
            // An unissued track with the same 777 start is rejected only by the braratroCard
            // parser.
            Assert.Equal(new[] { "auth", "jetton", "magnet" }, parsed("777-not-issued"));
            // With the mask ^999 added, the 777 track matches no mask, and only the magnet parser
            // still accepts it.
            JettonConfig.Instance.CardMasks.Add("^999");
            try
            {
                Assert.Equal(new[] { "magnet" }, parsed(track));
            }
            finally
            {
                // Clear assumes the mask list was empty before this test.
                JettonConfig.Instance.CardMasks.Clear();
            }
        }

        [Fact]
        public void GuestBalanceComesFromTheCardService()
        {
            var provider = ServiceFactory.Instance.GuestInfo.Providers.Single();
            string error;

            // The provider returns pairs of service name and balance. Here there is only the
            // payment service, holding 420.
            var balance = provider.GetGuestBalance(fixture.AddCard(420m).Track, out error);
            Assert.Null(error);
            Assert.Equal("Депозит", balance.Single().First);
            Assert.Equal(420m, balance.Single().Second);

            // An unknown track gives null, and the reason comes back in the out parameter.
            Assert.Null(provider.GetGuestBalance("777-not-issued", out error));
            Assert.Equal("Карта не найдена", error);
        }

        [Fact]
        public void FiscalChequeGetsTheCardBlockOfJettonPayments()
        {
            var order = fixture.Host.NewOrder(1m);
            fixture.Host.Pay(order, 150m, fixture.AddCard().Track);

            // The card block comes before the cheque as a left element. After the 150 payment it
            // shows the payment service at 850.00.
            var block = fixture.Host.Notifications.PrintCashCheque(order.Id).Single().BeforeCheque;
            Assert.Equal("left", block.Name.LocalName);
            Assert.Contains(block.Elements("pair"), p => (string)p.Attribute("left") == "Депозит" && (string)p.Attribute("right") == "850.00");
            // An order without a jetton payment gets no block.
            Assert.Empty(fixture.Host.Notifications.PrintCashCheque(fixture.Host.NewOrder(1m).Id));
            JettonConfig.Instance.BraratroCardInfoInCashCheque = false;
            try
            {
                Assert.Empty(fixture.Host.Notifications.PrintCashCheque(order.Id));
            }
            finally
            {
                JettonConfig.Instance.BraratroCardInfoInCashCheque = true;
            }
        }

        [Fact]
        public void CompatiblePaymentTypesFollowTheServerEntitiesOnceUpdated()
        {
            var entities = ServiceFactory.Instance.ServerEntities;
            var added = new NonCashPaymentType(Guid.NewGuid(), "braratroCard 2", fixture.Host.PaymentSystem);

            entities.Update(added);
            // Update alone does not change the list; it is refreshed only when
            // ServerEntitiesUpdateFinished is raised.
            Assert.DoesNotContain(added, JettonPluginContext.Service.CompatiblePaymentTypes);
            ServerEntitiesUpdateFinished.Raise();
            Assert.Contains(added, JettonPluginContext.Service.CompatiblePaymentTypes);

            added.Deleted = true;
            entities.Update(added);
            ServerEntitiesUpdateFinished.Raise();
            // After the added type is marked deleted and the update finishes, only the fixture's
            // payment type remains.
            Assert.Equal(new[] { fixture.Host.PaymentType }, JettonPluginContext.Service.CompatiblePaymentTypes);
        }

        [Fact]
        public void BackOfficeSettingsGiveTheApplicablePaymentTypes()
        {
            var settings = new Brarovo.Data.BraratroCardSettings(Guid.NewGuid());
            settings.ApplicablePaymentTypes.Add(new Brarovo.Data.PaymentType(JettonHost.PaymentTypeId, "braratroCard"));

            ServiceFactory.Instance.ServerEntities.SyncFromRms(settings);

            // The payment type in the settings is matched by id and resolves to the very object
            // the host uses.
            Assert.Same(fixture.Host.PaymentType, JettonConfig.Instance.ApplicablePaymentTypes.Single());
        }

        [Fact]
        public void CategoryMappingUpdateAddsThePaymentTypesAndCategories()
        {
            var mapping = JettonConfig.Instance.PaymentTypeAndCategoryMapping;
            try
            {
                // Starting from the empty mapping list, the update is expected to add one entry
                // for the host's payment type.
                JettonPluginContext.InitOrUpdateCategoryMapping(mapping);

                var type = mapping.Single();
                Assert.Equal(JettonHost.PaymentTypeId, type.Id);
                // The extended operations list holds a single empty string.
                Assert.Equal(new[] { "" }, type.ExtendedOperations);
                Assert.Equal(fixture.Host.Category.Id, type.CategoryMapping.Single().Id);
                // The update also writes the mapping to braratroCard.front.config.xml in the home
                // folder.
                var saved = File.ReadAllText(Path.Combine(Front.Common.Ui.Core.HomePathHelper.HomePath, "braratroCard.front.config.xml"));
                Assert.Contains(fixture.Host.Category.Id.ToString(), saved);
            }
            finally
            {
                mapping.Clear();
            }
        }
    }
}
