// Stand-in for the delivery zones of Brarovo.Common (Brarovo.Common.Services.DeliveryServices.Restrictions):
// a zone is a named list of streets with house-number ranges.
using System;
using System.Collections.Generic;

namespace Brarovo.Common.Services.DeliveryServices.Restrictions
{
    public enum HousesRangeType
    {
        ALL,
        EVEN,
        ODD,
        SPECIFIC_NUMBERS
    }

    public class DeliveryZone
    {
        public string Name { get; set; }
        public List<DeliveryZoneAddress> Addresses { get; set; } = new List<DeliveryZoneAddress>();
    }

    public class DeliveryZoneAddress
    {
        public Guid StreetId { get; set; }
        public string Index { get; set; }
        public HousesRange Houses { get; set; } = new HousesRange { IsUnlimitedRange = true };
    }

    public class HousesRange
    {
        public HousesRangeType Type { get; set; }
        public List<string> SpecificNumbers { get; set; } = new List<string>();
        public bool IsUnlimitedRange { get; set; }
        public int StartingNumber { get; set; }
        public int MaxNumber { get; set; }
    }
}
