// Stand-in for the delivery restrictions of Brarovo.Common (Brarovo.Common.Services.DeliveryServices.Restrictions):
// the restrictions that the back office replicates to the Front: common limits, restriction items per
// delivery terminal and the delivery zones.
using System;
using System.Collections.Generic;

namespace Brarovo.Common.Services.DeliveryServices.Restrictions
{
    // How the zone of a delivery address is found.
    public enum DeliveryRestrictionsMode
    {
        DO_NOT_USE,
        MANUALLY_DEFINED,
        FROM_MAP
    }

    public interface IDeliveryRestrictions
    {
        bool UseExternalAssignationService { get; }
        DeliveryRestrictionsMode ZonesMode { get; }
        IEnumerable<IDeliveryRestrictionItem> Restrictions { get; }
        IEnumerable<DeliveryZone> DeliveryZones { get; }
        bool RejectOnGeocodingError { get; }
        bool UseSameDeliveryDuration { get; }
        long DefaultDeliveryDurationInMinutes { get; }
        bool AddDeliveryServiceCost { get; }
        bool UseSameDeliveryServiceProduct { get; }
        bool UseSameMinSum { get; }
        decimal? DefaultMinSum { get; }
        bool UseSameWorkTimeInterval { get; }
        // Minutes since midnight; To < From means the interval ends after midnight.
        int? DefaultFrom { get; }
        int? DefaultTo { get; }
        bool UseSameRestrictionsOnAllWeek { get; }
    }

    public interface IDeliveryRestrictionItem
    {
        string Zone { get; }
        int Priority { get; }
        Guid? DeliveryTerminalId { get; }
        Guid DepartmentId { get; }
        long DeliveryDurationInMinutes { get; }
        decimal? MinSum { get; }
        int? From { get; }
        int? To { get; }
        // Bit 1 << (int)DayOfWeek for each allowed day.
        int WeekMap { get; }

        // Whether the item may serve orders of the department (and of the terminal, when one is given).
        bool Restrict(Guid departmentId, Guid? deliveryTerminalId);
    }

    public class DeliveryRestrictions : IDeliveryRestrictions
    {
        public bool UseExternalAssignationService { get; set; }
        public DeliveryRestrictionsMode ZonesMode { get; set; }
        public List<DeliveryRestrictionItem> Restrictions { get; set; } = new List<DeliveryRestrictionItem>();
        public List<DeliveryZone> DeliveryZones { get; set; } = new List<DeliveryZone>();
        public bool RejectOnGeocodingError { get; set; }
        public bool UseSameDeliveryDuration { get; set; }
        public long DefaultDeliveryDurationInMinutes { get; set; }
        public bool AddDeliveryServiceCost { get; set; }
        public bool UseSameDeliveryServiceProduct { get; set; }
        public bool UseSameMinSum { get; set; }
        public decimal? DefaultMinSum { get; set; }
        public bool UseSameWorkTimeInterval { get; set; }
        public int? DefaultFrom { get; set; }
        public int? DefaultTo { get; set; }
        public bool UseSameRestrictionsOnAllWeek { get; set; }

        IEnumerable<IDeliveryRestrictionItem> IDeliveryRestrictions.Restrictions
        {
            get { return Restrictions; }
        }

        IEnumerable<DeliveryZone> IDeliveryRestrictions.DeliveryZones
        {
            get { return DeliveryZones; }
        }
    }

    public class DeliveryRestrictionItem : IDeliveryRestrictionItem
    {
        public const int AllWeek = 0x7F;

        public string Zone { get; set; }
        public int Priority { get; set; }
        public Guid? DeliveryTerminalId { get; set; }
        public Guid DepartmentId { get; set; }
        public long DeliveryDurationInMinutes { get; set; }
        public decimal? MinSum { get; set; }
        public int? From { get; set; }
        public int? To { get; set; }
        public int WeekMap { get; set; } = AllWeek;

        public bool Restrict(Guid departmentId, Guid? deliveryTerminalId)
        {
            return DepartmentId == departmentId && (deliveryTerminalId == null || DeliveryTerminalId == deliveryTerminalId);
        }
    }
}
