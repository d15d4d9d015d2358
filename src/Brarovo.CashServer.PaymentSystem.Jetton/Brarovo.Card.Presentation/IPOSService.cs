/*
 * Declares the WCF contract of the card service and a client proxy for it. Every operation
 * declares CardServiceFault as its typed fault. Execute and ExecuteTransactional take a requestId
 * Guid, and Abort takes a requestId together with the accessor. POSServiceClient forwards each
 * call unchanged to the channel that ClientBase creates over a BasicHttpBinding, at the address
 * held in the static DefaultAddress when the client is constructed.
 */
using System;
using System.ServiceModel;
using Brarovo.Card.Presentation.DTO;

namespace Brarovo.Card.Presentation
{
    /// <summary>
    /// Сервис braratroCard для кассы: карты (носители), организации, операции по услугам карт и их отмена.
    /// </summary>
    [ServiceContract(Namespace = Namespaces.Service)]
    public interface IPOSService
    {
        [OperationContract]
        [FaultContract(typeof(CardServiceFault))]
        Accessor GetAccessor(string cardExternalId);

        [OperationContract]
        [FaultContract(typeof(CardServiceFault))]
        Organization GetOrganization(string organizationId);

        [OperationContract]
        [FaultContract(typeof(CardServiceFault))]
        ServiceResponse Execute(Guid requestId, Organization organization, Accessor accessor, string serviceId, decimal amount);

        /// <summary>
        /// Same signature as Execute. TransactionFlow Allowed lets the call be accepted with or
        /// without a transaction flowed from the client.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CardServiceFault))]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        ServiceResponse ExecuteTransactional(Guid requestId, Organization organization, Accessor accessor, string serviceId, decimal amount);

        [OperationContract]
        [FaultContract(typeof(CardServiceFault))]
        void Abort(Accessor accessor, Guid requestId);

        [OperationContract]
        [FaultContract(typeof(CardServiceFault))]
        AuthInfo RequestAuthorization(string organizationId, string cardExternalId);
    }

    /// <summary>
    /// Card state as reported in AuthInfo; BraratroCard keeps the value it is given.
    /// </summary>
    public enum ActivityStatus
    {
        Active,
        Inactive,
    }

    /// <summary>
    /// The contract and all DTOs take their namespaces from here. Changing either value breaks the
    /// match with the service's messages.
    /// </summary>
    internal static class Namespaces
    {
        public const string Service = "http://brarovo.com/card/presentation";
        public const string Data = "http://brarovo.com/card/presentation/dto";
    }

    /// <summary>
    /// Клиент сервиса braratroCard. Адрес по умолчанию задает хост (как запись client/endpoint в его конфигурации).
    /// </summary>
    public class POSServiceClient : ClientBase<IPOSService>, IPOSService
    {
        /// <summary>
        /// Read only in the constructor, so a new value affects only clients created after the
        /// change. Because it is static, one value serves the whole process.
        /// </summary>
        public static string DefaultAddress { get; set; } = "http://localhost:8730/braratroCard/POSService";

        /// <summary>
        /// Binding and endpoint are built in code, so no client endpoint section in the application
        /// configuration is consulted.
        /// </summary>
        public POSServiceClient()
            : base(new BasicHttpBinding(), new EndpointAddress(DefaultAddress))
        {
        }

        /// <summary>
        /// Every member below forwards to Channel. A CardServiceFault raised by the service reaches
        /// the caller as FaultException&lt;CardServiceFault&gt;.
        /// </summary>
        public Accessor GetAccessor(string cardExternalId) => Channel.GetAccessor(cardExternalId);

        public Organization GetOrganization(string organizationId) => Channel.GetOrganization(organizationId);

        public ServiceResponse Execute(Guid requestId, Organization organization, Accessor accessor, string serviceId, decimal amount) => Channel.Execute(requestId, organization, accessor, serviceId, amount);

        public ServiceResponse ExecuteTransactional(Guid requestId, Organization organization, Accessor accessor, string serviceId, decimal amount) => Channel.ExecuteTransactional(requestId, organization, accessor, serviceId, amount);

        public void Abort(Accessor accessor, Guid requestId) => Channel.Abort(accessor, requestId);

        public AuthInfo RequestAuthorization(string organizationId, string cardExternalId) => Channel.RequestAuthorization(organizationId, cardExternalId);
    }
}
