// Stand-in for Brarovo.Framework.WcfCommon.Internationalization.InternationalizationBehavior: sends the client's
// culture with every call in a message header, so that the service answers in the client's language.
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace Brarovo.Framework.WcfCommon.Internationalization
{
    public sealed class InternationalizationBehavior : IEndpointBehavior, IClientMessageInspector
    {
        public const string HeaderName = "Culture";
        public const string HeaderNamespace = "urn:brarovo:internationalization";

        private readonly string culture;

        public InternationalizationBehavior(string culture)
        {
            this.culture = culture;
        }

        public static CultureInfo GetIncomingCulture()
        {
            var headers = OperationContext.Current?.IncomingMessageHeaders;
            var index = headers == null ? -1 : headers.FindHeader(HeaderName, HeaderNamespace);
            return index < 0 ? Thread.CurrentThread.CurrentUICulture : CultureInfo.GetCultureInfo(headers.GetHeader<string>(index));
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            request.Headers.Add(MessageHeader.CreateHeader(HeaderName, HeaderNamespace, culture));
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
