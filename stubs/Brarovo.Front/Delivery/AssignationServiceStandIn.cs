// Stand-in for the external delivery assignation server (IDeliveryExternalAssignationService): assigns an
// address to the terminal of a table it is given instead of asking the real server.
using System;
using System.Collections.Generic;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Front.DeliveryRestrictions.Exceptions;

namespace Brarovo.Front.StandIn.Delivery
{
    public sealed class AssignationServiceStandIn : IDeliveryExternalAssignationService
    {
        public sealed class Assignment
        {
            public Guid DeliveryTerminalId { get; set; }
            public long DeliveryDurationInMinutes { get; set; }
            public decimal Latitude { get; set; }
            public decimal Longitude { get; set; }
            public string AddressId { get; set; }
        }

        // Address line -> the terminal that serves it.
        public Dictionary<string, Assignment> Assignments { get; } = new Dictionary<string, Assignment>();

        public bool Enabled { get; set; } = true;

        // The server cannot be reached.
        public bool Offline { get; set; }

        // The server fails with an error.
        public bool Failing { get; set; }

        public bool IsEnabled()
        {
            CheckAvailable();
            return Enabled;
        }

        public AssignationResponse AssignDeliveryToTerminal(AssignationRequest request)
        {
            CheckAvailable();
            Assignment assignment;
            var raw = request.DeliveryAddress?.Raw;
            // Only an exact match of the raw address line is looked up; the street id, house and
            // order fields of the request are not read.
            if (raw == null || !Assignments.TryGetValue(raw, out assignment))
                return new AssignationResponse { IsAllowed = false, RejectCause = "Адрес не найден: " + raw };

            var response = new AssignationResponse
            {
                IsAllowed = true,
                DeliveryTerminalId = assignment.DeliveryTerminalId,
                DeliveryDurationInMinutes = assignment.DeliveryDurationInMinutes,
                Latitude = assignment.Latitude,
                Longitude = assignment.Longitude,
                AddressId = assignment.AddressId
            };
            if (request.ForVerifying && request.SelectedDeliveryTerminalId.HasValue &&
                request.SelectedDeliveryTerminalId != assignment.DeliveryTerminalId)
            {
                response.IsAllowed = false;
                response.RejectCause = "Адрес обслуживает другой доставочный терминал";
            }
            return response;
        }

        private void CheckAvailable()
        {
            if (Offline)
                throw new ServiceConnectionException("Delivery assignation server is unreachable");
            if (Failing)
                throw new ServiceException("Delivery assignation server failed");
        }
    }
}
