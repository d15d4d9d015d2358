// Stand-in for the service contracts of Brarovo.Common (Brarovo.Common.Services.DeliveryServices.Restrictions):
// the external delivery assignation server and the geocoding server, with the data they exchange.
// Both services throw ServiceConnectionException when the server is unreachable and ServiceException on a server error.
using System;
using System.Collections.Generic;

namespace Brarovo.Common.Services.DeliveryServices.Restrictions
{
    public interface IDeliveryExternalAssignationService
    {
        bool IsEnabled();
        AssignationResponse AssignDeliveryToTerminal(AssignationRequest request);
    }

    public interface IDeliveryOrderGeocodeService
    {
        // point may be null: then the address is geocoded.
        DeliveryGeocodeResponse FindDeliveryZones(string address, DeliveryZonePoint point, Guid? deliveryId, Guid? orderId);
    }

    public class AssignationAddress
    {
        // The address as one line, e.g. "Город, Улица, Дом/Корпус".
        public string Raw { get; set; }
        public Guid StreetId { get; set; }
        public string Index { get; set; }
        public string House { get; set; }

        public override string ToString()
        {
            return Raw;
        }
    }

    public class AssignationOrderItem
    {
        public Guid ProductId { get; set; }
        public decimal Amount { get; set; }
    }

    public class AssignationRequest
    {
        public AssignationRequest(bool isCourierDelivery, string deliveryDate, decimal deliverySum, decimal discountSum, bool forVerifying,
            AssignationAddress deliveryAddress, IEnumerable<AssignationOrderItem> orderItems, Guid? selectedDeliveryTerminalId)
        {
            IsCourierDelivery = isCourierDelivery;
            DeliveryDate = deliveryDate;
            DeliverySum = deliverySum;
            DiscountSum = discountSum;
            ForVerifying = forVerifying;
            DeliveryAddress = deliveryAddress;
            OrderItems = orderItems;
            SelectedDeliveryTerminalId = selectedDeliveryTerminalId;
        }

        public bool IsCourierDelivery { get; }
        public string DeliveryDate { get; }
        public decimal DeliverySum { get; }
        public decimal DiscountSum { get; }
        public bool ForVerifying { get; }
        public AssignationAddress DeliveryAddress { get; }
        public IEnumerable<AssignationOrderItem> OrderItems { get; }
        public Guid? SelectedDeliveryTerminalId { get; }
    }

    public class AssignationResponse
    {
        public bool IsAllowed { get; set; }
        public string RejectCause { get; set; }
        public Guid? DeliveryTerminalId { get; set; }
        public long DeliveryDurationInMinutes { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public string AddressId { get; set; }
    }

    public class DeliveryZonePoint
    {
        public DeliveryZonePoint(decimal latitude, decimal longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public decimal Latitude { get; }
        public decimal Longitude { get; }
    }

    public class DeliveryGeocodeResponse
    {
        public bool Error { get; set; }
        public bool AddressNotFoundError { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        // Names of the zones that contain the point.
        public IList<string> Zones { get; set; } = new List<string>();
    }
}
