/*
 * Server-side singleton holding the payment types the card plugin applies to. It is filled from a
 * stored Brarovo.Data settings object, and JettonConfig reads it.
 */
using Brarovo.CashServer.Data;
using Brarovo.CashServer.PaymentSystem;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.XmlSerialization.DeserializationContexts;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.CashServer.PaymentSystem.Jetton
{
    [ServerRootEntity]
    internal sealed class BraratroCardSettings : ServerEntity, IRmsAssignable<Brarovo.Data.BraratroCardSettings>
    {
        public List<IPaymentType> ApplicablePaymentTypes
        {
            get { return applicablePaymentTypes; }
        }

        public void ConvertFrom(Brarovo.Data.BraratroCardSettings source, IDeserializationContext cache)
        {
            // Copies the base persisted-entity fields first, then rebuilds the derived
            // payment-type list.
            ReadPersistedEntityFields(source);
            // Each stored payment type is resolved through the deserialization cache. Set replaces
            // the list's contents, so repeated conversions do not accumulate entries.
            this.applicablePaymentTypes.Set(source.ApplicablePaymentTypes.Select(t => PaymentType.GetPaymentTypeFor(t, cache)).Cast<IPaymentType>());
        }

        private readonly List<IPaymentType> applicablePaymentTypes = new List<IPaymentType>();
    }
}
