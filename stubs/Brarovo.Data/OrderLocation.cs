// Stand-in for Brarovo.Data.OrderLocation of the maker's data model: the coordinates of a delivery order.
namespace Brarovo.Data
{
    public sealed class OrderLocation
    {
        public OrderLocation(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.######}, {1:0.######}", Latitude, Longitude);
        }
    }
}
