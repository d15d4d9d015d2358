// Stand-in for the RMS (back office) entities of Brarovo.Data that the braratroCard plugin syncs from:
// the persisted-entity base, the payment type and the braratroCard settings with their applicable payment types.
using System;
using System.Collections.Generic;

namespace Brarovo.Data
{
    public abstract class PersistedEntity
    {
        protected PersistedEntity(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; private set; }

        public bool Deleted { get; set; }
    }

    public class PaymentType : PersistedEntity
    {
        public PaymentType(Guid id, string name) : base(id)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class BraratroCardSettings : PersistedEntity
    {
        public BraratroCardSettings(Guid id) : base(id)
        {
            ApplicablePaymentTypes = new List<PaymentType>();
        }

        public List<PaymentType> ApplicablePaymentTypes { get; private set; }
    }
}
