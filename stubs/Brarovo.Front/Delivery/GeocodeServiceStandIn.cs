// Stand-in for the geocoding server of the delivery map (IDeliveryOrderGeocodeService): answers from a
// gazetteer (address -> point) and named zone polygons it is given, instead of the Bing Maps backed server.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Front.DeliveryRestrictions.Exceptions;

namespace Brarovo.Front.StandIn.Delivery
{
    public sealed class GeocodeServiceStandIn : IDeliveryOrderGeocodeService
    {
        // Address line -> point.
        public Dictionary<string, DeliveryZonePoint> Gazetteer { get; } = new Dictionary<string, DeliveryZonePoint>();

        // Zone name -> polygon (latitude, longitude pairs).
        public Dictionary<string, DeliveryZonePoint[]> Zones { get; } = new Dictionary<string, DeliveryZonePoint[]>();

        // The server cannot be reached.
        public bool Offline { get; set; }

        // The server answers, but its geocoder reports an error.
        public bool GeocoderError { get; set; }

        public DeliveryGeocodeResponse FindDeliveryZones(string address, DeliveryZonePoint point, Guid? deliveryId, Guid? orderId)
        {
            if (Offline)
                throw new ServiceConnectionException("Geocoding server is unreachable");
            if (GeocoderError)
                return new DeliveryGeocodeResponse { Error = true };
            if (point == null && (address == null || !Gazetteer.TryGetValue(address, out point)))
                return new DeliveryGeocodeResponse { AddressNotFoundError = true };

            return new DeliveryGeocodeResponse
            {
                Latitude = point.Latitude,
                Longitude = point.Longitude,
                Zones = Zones.Where(z => Contains(z.Value, point)).Select(z => z.Key).ToList()
            };
        }

        // Ray casting along the longitude axis.
        private static bool Contains(DeliveryZonePoint[] polygon, DeliveryZonePoint point)
        {
            var inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                var a = polygon[i];
                var b = polygon[j];
                if ((a.Latitude > point.Latitude) != (b.Latitude > point.Latitude) &&
                    point.Longitude < (b.Longitude - a.Longitude) * (point.Latitude - a.Latitude) / (b.Latitude - a.Latitude) + a.Longitude)
                    inside = !inside;
            }
            return inside;
        }
    }
}
