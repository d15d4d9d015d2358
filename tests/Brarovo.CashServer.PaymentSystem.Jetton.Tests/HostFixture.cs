/*
 * Shared fixture for every test in the jetton collection. xUnit creates it once, and it runs a
 * CardServiceHost and a JettonHost that use the same port, with a card store loaded from cards.xml
 * in the output folder and a temporary home folder. The constructor starts the card service before
 * the host. Start and StartCardService are public so that tests which dispose either host can
 * bring it back with the same store, port and home. The store outlives these restarts, so cards
 * added by AddCard stay known to the card service throughout the run.
 */
using System;
using System.IO;
using System.Linq;
using Brarovo.Card.Presentation;
using Brarovo.Card.Service;
using Brarovo.CashServer.StandIn.Jetton;
using Xunit;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Tests
{
    [CollectionDefinition("jetton")]
    public sealed class JettonCollection : ICollectionFixture<HostFixture>
    {
    }

    /// <summary>The card service stand-in on a free port of 127.0.0.1 and the plugin started by the Cash Server stand-in.</summary>
    public sealed class HostFixture : IDisposable
    {
        private readonly string home = Path.Combine(Path.GetTempPath(), "jetton-tests-" + Guid.NewGuid().ToString("N"));
        private readonly CardStore store = CardStore.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cards.xml"));
        /// <summary>
        /// The port is chosen once and passed to both hosts, so restarting either one keeps them on
        /// the same port.
        /// </summary>
        private readonly int port = JettonHost.FreePort();

        public HostFixture()
        {
            StartCardService();
            Start();
        }

        public CardServiceHost Cards { get; private set; }

        public JettonHost Host { get; private set; }

        public void Start()
        {
            // Each call builds a new host on the same home folder. In these tests it is called
            // again only after Host.Dispose.
            Host = new JettonHost(typeof(JettonPluginContext).Assembly, home, port);
            Host.Start();
        }

        public void StartCardService()
        {
            // The new service wraps the same store object, so cards added before a restart are
            // still found afterwards.
            Cards = new CardServiceHost(store, port);
        }

        /// <summary>A new card of its own: its payment service (mapped to the braratroCard payment type) and the extra services.</summary>
        public CardRecord AddCard(decimal? balance = 1000m, ActivityStatus state = ActivityStatus.Active, decimal? usesLeft = null, params ServiceRecord[] services)
        {
            // The track is 777 plus the first 10 hex digits of a new Guid (13 characters), so each
            // test gets a card that no other test touches.
            var card = new CardRecord { Track = "777" + Guid.NewGuid().ToString("N").Substring(0, 10), Owner = "Гость", State = state };
            // The payment service is mapped to JettonHost.PaymentTypeId and starts with the given
            // balance (1000 by default) and uses-left limit.
            card.Services.Add(new ServiceRecord { External = "payment", Name = "Депозит", Kind = ServiceKind.Debit, Balance = balance, UsesLeft = usesLeft, ExternalMapping = { JettonHost.PaymentTypeId.ToString() } });
            card.Services.AddRange(services);
            store.Cards.Add(card);
            return card;
        }

        public static decimal? Balance(CardRecord card, string service = "payment")
        {
            // Single throws unless exactly one service on the card has that External id.
            return card.Services.Single(s => s.External == service).Balance;
        }

        public void Dispose()
        {
            Host.Dispose();
            Cards.Dispose();
            // Deleting the home folder comes after both hosts are disposed.
            Directory.Delete(home, true);
        }
    }
}
