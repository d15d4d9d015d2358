// Stand-in for the braratroCard card service's host: serves CardService over BasicHttpBinding on 127.0.0.1 only.
using System;
using System.ServiceModel;
using Brarovo.Card.Presentation;

namespace Brarovo.Card.Service
{
    public sealed class CardServiceHost : IDisposable
    {
        private readonly ServiceHost host;

        public CardServiceHost(CardStore store, int port)
        {
            host = new ServiceHost(new CardService(store));
            host.AddServiceEndpoint(typeof(IPOSService), new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, "http://127.0.0.1:" + port + "/braratroCard/POSService");
            host.Open();
        }

        public static IDisposable Start(string cardsFile, int port)
        {
            return new CardServiceHost(CardStore.Load(cardsFile), port);
        }

        public void Dispose()
        {
            try
            {
                host.Close();
            }
            catch (CommunicationException)
            {
                host.Abort();
            }
        }
    }
}
