// Stand-in for the Front's delivery order editor (the caller of DeliveryRestrictionService, absent here):
// command "delivery" builds delivery restrictions, checks sample orders against them and prints the results.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;
using Brarovo.Front.DeliveryRestrictions;
using Brarovo.Front.DeliveryRestrictions.Restrictions;
using RestrictionsData = Brarovo.Common.Services.DeliveryServices.Restrictions.DeliveryRestrictions;

namespace Brarovo.Front.StandIn.Delivery
{
    internal static class DeliveryCommand
    {
        private static readonly Guid Department = new Guid("00000000-0000-0000-0000-0000000000d1");
        private static readonly Guid CentreTerminal = new Guid("00000000-0000-0000-0000-0000000000a1");
        private static readonly Guid NorthTerminal = new Guid("00000000-0000-0000-0000-0000000000a2");
        private static readonly Guid LeninaStreet = Guid.NewGuid();
        private static readonly Guid MiraStreet = Guid.NewGuid();
        // Wednesday.
        private static readonly DateTime Day = new DateTime(2026, 12, 9);

        /// <summary>
        /// The arguments are not read, and the run returns 0 whatever the checks print.
        /// </summary>
        public static int Run(string[] args)
        {
            var geocoder = new GeocodeServiceStandIn();
            geocoder.Gazetteer["Москва, Ленина, 5"] = new DeliveryZonePoint(55.75m, 37.61m);
            geocoder.Gazetteer["Москва, Мира, 12"] = new DeliveryZonePoint(55.80m, 37.63m);
            geocoder.Zones["Центр"] = Square(55.70m, 37.55m, 55.78m, 37.70m);
            geocoder.Zones["Север"] = Square(55.78m, 37.55m, 55.90m, 37.70m);
            var assignation = new AssignationServiceStandIn();
            assignation.Assignments["Москва, Ленина, 5"] = new AssignationServiceStandIn.Assignment
            {
                DeliveryTerminalId = CentreTerminal, DeliveryDurationInMinutes = 40, Latitude = 55.75m, Longitude = 37.61m, AddressId = "addr-5"
            };
            var service = new DeliveryRestrictionService(assignation, geocoder);

            Console.WriteLine("Geocoding address:");
            Console.WriteLine("  default:             " + service.GetAddressForGeocoding("Москва", "Ленина", "5", null, "101000", null));
            Console.WriteLine("  default + building:  " + service.GetAddressForGeocoding("Москва", "Ленина", "5", "2", "101000", null));
            Console.WriteLine("  custom {4}, {0}, {1} {2}: " + service.GetAddressForGeocoding("Москва", "Ленина", "5", null, "101000", "{4}, {0}, {1} {2}"));
            Console.WriteLine("  bad {7} (logged, default used): " + service.GetAddressForGeocoding("Москва", "Ленина", "5", null, "101000", "{7}"));
            Console.WriteLine("External assignation enabled: " + service.IsExternalAssignationEnabled());

            var manual = Restrictions(DeliveryRestrictionsMode.MANUALLY_DEFINED);
            Console.WriteLine("Orders, zones defined by hand:");
            Check(service, "Ленина 5, 800, Wed 14:00", Order(manual, "Ленина", LeninaStreet, "5", 800m, Day.AddHours(14)));
            Check(service, "Ленина 5, 300, Wed 14:00", Order(manual, "Ленина", LeninaStreet, "5", 300m, Day.AddHours(14)));
            Check(service, "Ленина 5, 800, Wed 09:00", Order(manual, "Ленина", LeninaStreet, "5", 800m, Day.AddHours(9)));
            Check(service, "Мира 12, 800, Wed 14:00", Order(manual, "Мира", MiraStreet, "12", 800m, Day.AddHours(14)));
            Check(service, "Мира 12, 800, Sun 14:00", Order(manual, "Мира", MiraStreet, "12", 800m, Day.AddDays(4).AddHours(14)));
            Check(service, "Мира 7, 800, Wed 14:00", Order(manual, "Мира", MiraStreet, "7", 800m, Day.AddHours(14)));

            var map = Restrictions(DeliveryRestrictionsMode.FROM_MAP);
            Console.WriteLine("Orders, zones from the map (geocoder stand-in):");
            Check(service, "Мира 12, 800, Wed 14:00", Order(map, "Мира", MiraStreet, "12", 800m, Day.AddHours(14)));
            Check(service, "Тверская 1, 800, Wed 14:00", Order(map, "Тверская", Guid.NewGuid(), "1", 800m, Day.AddHours(14)));
            geocoder.Offline = true;
            Check(service, "Мира 12, geocoder offline", Order(map, "Мира", MiraStreet, "12", 800m, Day.AddHours(14)));
            geocoder.Offline = false;

            Console.WriteLine("Terminals allowed for Ленина 5 (map), Wed 14:00:");
            var allowed = service.GetAllowedRestrictions(Order(map, "Ленина", LeninaStreet, "5", 800m, Day.AddHours(14)));
            if (allowed.IsAllowed)
                foreach (var item in allowed.AllowedItems)
                    Console.WriteLine("  " + Name(item.DeliveryTerminalId) + ", priority " + item.Priority + ", " + item.DeliveryDurationInMinutes + " min, at " + allowed.Location);
            else
                Console.WriteLine("  none: " + allowed.Error);

            var external = Restrictions(DeliveryRestrictionsMode.DO_NOT_USE);
            external.UseExternalAssignationService = true;
            Console.WriteLine("Orders, external assignation (stand-in):");
            Check(service, "Ленина 5 to Центр", Order(external, "Ленина", LeninaStreet, "5", 800m, Day.AddHours(14), CentreTerminal));
            Check(service, "Ленина 5 to Север", Order(external, "Ленина", LeninaStreet, "5", 800m, Day.AddHours(14), NorthTerminal));
            assignation.Offline = true;
            Check(service, "Ленина 5, server offline", Order(external, "Ленина", LeninaStreet, "5", 800m, Day.AddHours(14), CentreTerminal));
            return 0;
        }

        private static RestrictionsData Restrictions(DeliveryRestrictionsMode mode)
        {
            return new RestrictionsData
            {
                ZonesMode = mode,
                DefaultDeliveryDurationInMinutes = 60,
                Restrictions =
                {
                    // Centre: every day 10:00-23:00 (cooking starts at 10:00 at the earliest), from 500.
                    new DeliveryRestrictionItem { Zone = "Центр", Priority = 1, DepartmentId = Department, DeliveryTerminalId = CentreTerminal,
                        DeliveryDurationInMinutes = 45, MinSum = 500m, From = 10 * 60, To = 23 * 60 },
                    // North: Monday to Friday.
                    new DeliveryRestrictionItem { Zone = "Север", Priority = 2, DepartmentId = Department, DeliveryTerminalId = NorthTerminal,
                        DeliveryDurationInMinutes = 60, WeekMap = 0x3E }
                },
                DeliveryZones =
                {
                    new DeliveryZone { Name = "Центр", Addresses = { new DeliveryZoneAddress { StreetId = LeninaStreet } } },
                    new DeliveryZone { Name = "Север", Addresses = { new DeliveryZoneAddress { StreetId = MiraStreet,
                        Houses = new HousesRange { Type = HousesRangeType.EVEN, StartingNumber = 2, MaxNumber = 40 } } } }
                }
            };
        }

        private static DeliveryCheckRestrictionsRequest Order(IDeliveryRestrictions restrictions, string street, Guid streetId, string house,
            decimal sum, DateTime date, Guid? terminal = null)
        {
            return new DeliveryCheckRestrictionsRequest
            {
                DeliveryRestrictions = restrictions,
                IsCourierDelivery = true,
                DeliveryAddress = new AssignationAddress { Raw = "Москва, " + street + ", " + house, StreetId = streetId, House = house },
                DeliveryDate = date,
                DeliverySum = sum,
                DepartmentId = Department,
                DeliveryTerminalId = terminal,
                OrderItems = new List<AssignationOrderItem> { new AssignationOrderItem { ProductId = Guid.Empty, Amount = 1 } }
            };
        }

        private static void Check(DeliveryRestrictionService service, string order, DeliveryCheckRestrictionsRequest request)
        {
            var result = service.CheckIfDeliveryAllowed(request);
            Console.WriteLine("  " + order + ": " + (result.Allow
                ? "ALLOWED, " + Name(result.DeliveryTerminalId) + ", " + result.DeliveryDurationInMinutes + " min" +
                    (result.Location != null ? ", at " + result.Location : "") + (result.Error != null ? ", warning: " + result.Error : "")
                : "REJECTED: " + result.Error.Replace(Environment.NewLine, " ")));
        }

        private static string Name(Guid? terminal)
        {
            return terminal == CentreTerminal ? "terminal Центр" : terminal == NorthTerminal ? "terminal Север" : "no terminal";
        }

        private static DeliveryZonePoint[] Square(decimal lat1, decimal lon1, decimal lat2, decimal lon2)
        {
            return new[] { new DeliveryZonePoint(lat1, lon1), new DeliveryZonePoint(lat1, lon2), new DeliveryZonePoint(lat2, lon2), new DeliveryZonePoint(lat2, lon1) };
        }
    }
}
