/*
 * Defines the data contracts exchanged with the card service over WCF: the card accessor and
 * organization sent with requests, the operation result with its balance blocks, the fault body,
 * and the authorization answer listing the card's services. Every type uses the same data
 * namespace constant from Namespaces, so the serializer can match them to the service's messages,
 * and each exchanged property carries DataMember. Accessor's ToString passes the number through
 * CardUtils.MaskCardTrack instead of printing it raw, while Organization prints both of its fields
 * as they are.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Card.Presentation.DTO
{
    /// <summary>Носитель (карта) и его владелец.</summary>
    [DataContract(Namespace = Namespaces.Data)]
    public sealed class Accessor
    {
        [DataMember] public string Number { get; set; }
        [DataMember] public string OwnerName { get; set; }

        /// <summary>
        /// Only Number is masked and OwnerName goes in unchanged, so an accessor with owner "A"
        /// yields {Accessor: Number=&lt;masked track&gt;, OwnerName=A}.
        /// </summary>
        public override string ToString() => "{Accessor: Number=" + Framework.Common.CardUtils.MaskCardTrack(Number) + ", OwnerName=" + OwnerName + "}";
    }

    [DataContract(Namespace = Namespaces.Data)]
    public sealed class Organization
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }

        public override string ToString() => "{Organization: Id=" + Id + ", Name=" + Name + "}";
    }

    /// <summary>Результат операции: номер операции сервиса, время, сумма и остатки услуг карты.</summary>
    [DataContract(Namespace = Namespaces.Data)]
    public sealed class ServiceResponse
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public DateTime HostTime { get; set; }
        [DataMember] public decimal OperationSum { get; set; }
        [DataMember] public ServiceResponseBlock[] Blocks { get; set; }
    }

    [DataContract(Namespace = Namespaces.Data)]
    public sealed class ServiceResponseBlock
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public decimal Value { get; set; }
        [DataMember] public string[] Additional { get; set; }
    }

    /// <summary>Ошибка бизнес-логики сервиса; текст для пользователя - в Reason ошибки.</summary>
    [DataContract(Namespace = Namespaces.Data)]
    public sealed class CardServiceFault
    {
        [DataMember] public string Message { get; set; }
    }

    [DataContract(Namespace = Namespaces.Data)]
    public sealed class AuthInfo
    {
        [DataMember] public string AccessorNumber { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public ActivityStatus State { get; set; }
        /// <summary>
        /// Nullable, so it stays null when the message carries no deactivation date.
        /// </summary>
        [DataMember] public DateTime? DeactivationDate { get; set; }
        [DataMember] public ServiceInfo[] AvailableServices { get; set; }
    }

    /// <summary>Услуга карты: лимит (остаток), оставшиеся использования и типы оплаты, с которыми она связана.</summary>
    [DataContract(Namespace = Namespaces.Data)]
    public sealed class ServiceInfo
    {
        [DataMember] public string External { get; set; }
        [DataMember] public string Name { get; set; }
        /// <summary>
        /// Both limits are nullable and stay null when the service sends no value for them.
        /// </summary>
        [DataMember] public decimal? MaxLimit { get; set; }
        [DataMember] public decimal? UsesLeft { get; set; }
        [DataMember] public string[] ExternalMapping { get; set; }
    }
}
