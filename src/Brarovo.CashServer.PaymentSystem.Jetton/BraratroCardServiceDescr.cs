/*
 * Immutable descriptor of a card service: its id, name, optional limit and remaining uses,
 * external mapping list and optional deactivation date. All properties are set only by the full
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.CashServer.PaymentSystem.Jetton
{
    public sealed class BraratroCardServiceDescr
    {
        public string ServiceId { get; private set; }
        public string ServiceName { get; private set; }
        public decimal? MaxLimit { get; private set; }
        public decimal? UsesLeft { get; private set; }
        public List<string> ExternalMapping { get; private set; }
        public DateTime? DeactivationDate { get; private set; }

        /// <summary>
        /// Leaves every property at its default, so ExternalMapping stays null here, unlike after
        /// the other constructor.
        /// </summary>
        public BraratroCardServiceDescr() { }

        public BraratroCardServiceDescr(string serviceId, string serviceName, decimal? maxLimit, decimal? usesLeft, IEnumerable<string> externalMapping, DateTime? deactivationDate)
        {
            this.ServiceId = serviceId;
            this.ServiceName = serviceName;
            this.MaxLimit = maxLimit;
            this.UsesLeft = usesLeft;
            this.DeactivationDate = deactivationDate;
            // A null mapping becomes an empty list. Any other sequence is copied into a new list,
            // so later changes to the caller's collection do not show through.
            this.ExternalMapping = externalMapping == null ? new List<string>() : externalMapping.ToList();
        }
    }
}
