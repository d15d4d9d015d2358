// Stand-in for the Cash Server's payment model (namespace Brarovo.CashServer.PaymentSystem): payment systems,
// payment types, and the registry of external (plugin) non-cash payment types.
using System;
using System.Collections.Generic;
using Brarovo.CashServer.Data;
using Brarovo.CashServer.Services.Data;
using Brarovo.CashServer.Services.Data.Payment;
using Brarovo.Data;
using Brarovo.Framework.Common.XmlSerialization.DeserializationContexts;

namespace Brarovo.CashServer.PaymentSystem
{
    public sealed class PaymentSystem : ServerEntity
    {
        public PaymentSystem(Guid id, string name) : base(id)
        {
            Name = name;
            ActivationProducts = new List<Product>();
        }

        public string Name { get; private set; }

        public Product ReplenishProduct { get; set; }

        public List<Product> ActivationProducts { get; private set; }
    }

    public interface IPaymentType
    {
        Guid Id { get; }

        string Name { get; }
    }

    public interface INonCashPaymentType : IPaymentType
    {
        bool HasNominal { get; }

        decimal Nominal { get; }

        int ChecksNumber { get; }

        bool PrintErrorMessages { get; }

        PaymentSystem PaymentSystem { get; }
    }

    public abstract class PaymentType : ServerEntity, IPaymentType
    {
        protected PaymentType(Guid id, string name) : base(id)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public static PaymentType GetPaymentTypeFor(Brarovo.Data.PaymentType rmsPaymentType, IDeserializationContext context)
        {
            return (PaymentType)context.Resolve(typeof(PaymentType), rmsPaymentType.Id);
        }
    }

    public sealed class NonCashPaymentType : PaymentType, INonCashPaymentType
    {
        private static readonly Dictionary<string, IExternalNonCashPaymentType> externalTypes = new Dictionary<string, IExternalNonCashPaymentType>();

        public NonCashPaymentType(Guid id, string name, PaymentSystem paymentSystem) : base(id, name)
        {
            PaymentSystem = paymentSystem;
        }

        public bool HasNominal { get; set; }

        public decimal Nominal { get; set; }

        public int ChecksNumber { get; set; }

        public bool PrintErrorMessages { get; set; }

        public PaymentSystem PaymentSystem { get; private set; }

        public static void RegisterExternalPaymentType(string paymentSystemName, IExternalNonCashPaymentType type)
        {
            lock (externalTypes)
                externalTypes[paymentSystemName] = type;
        }

        public IExternalNonCashPaymentType ExternalType
        {
            get
            {
                lock (externalTypes)
                    return PaymentSystem != null && externalTypes.TryGetValue(PaymentSystem.Name, out var type) ? type : null;
            }
        }

        public IPaymentItem CreatePaymentItem(decimal sum)
        {
            var item = ExternalType.CreatePaymentItem(Guid.NewGuid(), this);
            item.Sum = sum;
            return item;
        }
    }
}
