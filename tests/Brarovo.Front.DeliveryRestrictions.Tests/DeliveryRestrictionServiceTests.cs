/*
 * Checks DeliveryRestrictionService against a geocoder and an assignation service whose answers
 * the constructor fills in: a gazetteer of three addresses, two square zones and one external
 * assignment. Restrictions builds two items, Centre and North, for one department, and Order
 * builds a courier order for 800 at 14:00 on the base Wednesday. Tests then change one setting at
 * a time and read Allow, Error, terminal and duration. xUnit makes a new instance per test, so
 * flags set on the geocoder or assignation object do not carry over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Framework.Common;
using Brarovo.Front.DeliveryRestrictions.Restrictions;
using Brarovo.Front.Localization.Resources;
using Brarovo.Front.StandIn.Delivery;
using Xunit;
using RestrictionsData = Brarovo.Common.Services.DeliveryServices.Restrictions.DeliveryRestrictions;
using R = Brarovo.Front.Localization.Resources.DeliveryRestrictionsLocalResources;

namespace Brarovo.Front.DeliveryRestrictions.Tests
{
    public class DeliveryRestrictionServiceTests
    {
        /// <summary>
        /// Random ids shared by every test in the run; only equality with them matters.
        /// </summary>
        static readonly Guid Department = Guid.NewGuid();
        static readonly Guid Centre = Guid.NewGuid();
        static readonly Guid North = Guid.NewGuid();
        static readonly Guid Lenina = Guid.NewGuid();
        static readonly Guid Mira = Guid.NewGuid();
        static readonly DateTime Wednesday = new DateTime(2026, 12, 9);

        readonly GeocodeServiceStandIn geocoder = new GeocodeServiceStandIn();
        readonly AssignationServiceStandIn assignation = new AssignationServiceStandIn();
        readonly DeliveryRestrictionService service;

        public DeliveryRestrictionServiceTests()
        {
            // Centre covers latitude 1–2 by longitude 1–2 and North covers latitude 1–2 by
            // longitude 2–3. So Lenina 5 falls in Centre, Mira 12 in North and Field 1 in neither,
            // and addresses missing here, such as Nowhere 1, are not found.
            geocoder.Gazetteer["Lenina 5"] = new DeliveryZonePoint(1.5m, 1.5m);
            geocoder.Gazetteer["Mira 12"] = new DeliveryZonePoint(1.5m, 2.5m);
            geocoder.Gazetteer["Field 1"] = new DeliveryZonePoint(9m, 9m);
            geocoder.Zones["Centre"] = Square(1m, 1m, 2m, 2m);
            geocoder.Zones["North"] = Square(1m, 2m, 2m, 3m);
            // Only Lenina 5 has an external assignment: the Centre terminal with 40 minutes,
            // unlike Centre's own 45, so tests can tell where a duration came from.
            assignation.Assignments["Lenina 5"] = new AssignationServiceStandIn.Assignment
            {
                DeliveryTerminalId = Centre, DeliveryDurationInMinutes = 40, Latitude = 1.5m, Longitude = 1.5m, AddressId = "a5"
            };
            service = new DeliveryRestrictionService(assignation, geocoder);
        }

        static RestrictionsData Restrictions(DeliveryRestrictionsMode mode)
        {
            // Centre has priority 1, a minimum sum of 500 and a From/To window; North has priority
            // 2, no minimum sum and a week map. By address lists, Centre covers all of Lenina
            // street and North only even houses 2 to 40 of Mira, so Mira 12 is North and Mira 7 is
            // in no zone.
            return new RestrictionsData
            {
                ZonesMode = mode,
                DefaultDeliveryDurationInMinutes = 30,
                Restrictions =
                {
                    new DeliveryRestrictionItem { Zone = "Centre", Priority = 1, DepartmentId = Department, DeliveryTerminalId = Centre,
                        DeliveryDurationInMinutes = 45, MinSum = 500m, From = 600, To = 1380 },
                    new DeliveryRestrictionItem { Zone = "North", Priority = 2, DepartmentId = Department, DeliveryTerminalId = North,
                        DeliveryDurationInMinutes = 60, WeekMap = 0x3E }
                },
                DeliveryZones =
                {
                    new DeliveryZone { Name = "Centre", Addresses = { new DeliveryZoneAddress { StreetId = Lenina } } },
                    new DeliveryZone { Name = "North", Addresses = { new DeliveryZoneAddress { StreetId = Mira, Index = "129",
                        Houses = new HousesRange { Type = HousesRangeType.EVEN, StartingNumber = 2, MaxNumber = 40 } } } }
                }
            };
        }

        static DeliveryCheckRestrictionsRequest Order(IDeliveryRestrictions restrictions, string address, decimal sum = 800m, double hour = 14, int day = 0, Guid? terminal = null)
        {
            // The street id is Mira's only for addresses starting with "Mira" and Lenina's for all
            // others, including Field 1 and Nowhere 1, which the map tests tell apart by raw text
            // alone. An address without a space makes parts[1] throw.
            var parts = address.Split(' ');
            return new DeliveryCheckRestrictionsRequest
            {
                DeliveryRestrictions = restrictions,
                IsCourierDelivery = true,
                DeliveryAddress = new AssignationAddress { Raw = address, StreetId = parts[0] == "Mira" ? Mira : Lenina, House = parts[1] },
                DeliveryDate = Wednesday.AddDays(day).AddHours(hour),
                DeliverySum = sum,
                DepartmentId = Department,
                DeliveryTerminalId = terminal
            };
        }

        static DeliveryZonePoint[] Square(decimal lat1, decimal lon1, decimal lat2, decimal lon2)
        {
            // The four corners go around the rectangle in order, so they form a closed outline and
            // not a crossed one.
            return new[] { new DeliveryZonePoint(lat1, lon1), new DeliveryZonePoint(lat1, lon2), new DeliveryZonePoint(lat2, lon2), new DeliveryZonePoint(lat2, lon1) };
        }

        /// <summary>
        /// In FROM_MAP mode, Mira 12's zone comes from its geocoded point inside the North square
        /// instead of from the street list.
        /// </summary>
        [Theory]
        [InlineData(DeliveryRestrictionsMode.MANUALLY_DEFINED, "Lenina 5", "Centre", 45)]
        [InlineData(DeliveryRestrictionsMode.MANUALLY_DEFINED, "Mira 12", "North", 60)]
        [InlineData(DeliveryRestrictionsMode.FROM_MAP, "Mira 12", "North", 60)]
        public void CheckIfDeliveryAllowed_FindsTerminalByZone(DeliveryRestrictionsMode mode, string address, string terminal, long duration)
        {
            var request = Order(Restrictions(mode), address);
            var result = service.CheckIfDeliveryAllowed(request);

            Assert.True(result.Allow, result.Error);
            Assert.Equal(terminal == "Centre" ? Centre : North, result.DeliveryTerminalId);
            Assert.Equal(duration, result.DeliveryDurationInMinutes);
            // The result carries the request's hash, so a caller can tell which request an answer
            // belongs to.
            Assert.Equal(request.CalculateHash(), result.DeliveryRestrictionsRequestHash);
        }

        public static IEnumerable<object[]> Rejects()
        {
            // Each row changes one thing from an order that passes: sum 300 is below Centre's 500,
            // 10:30 is outside Centre's time window, four days later falls on North's week map,
            // and odd house 7 is outside North's even range.
            yield return new object[] { "Lenina 5", 300m, 14.0, 0, R.SumIsLessThenMinimum };
            yield return new object[] { "Lenina 5", 800m, 10.5, 0, string.Format(R.DeliveryTimeIsUnacceptableToRestrictionItem, "Centre") };
            yield return new object[] { "Mira 12", 800m, 14.0, 4, R.DayOfTheWeekIsUnacceptable };
            yield return new object[] { "Mira 7", 800m, 14.0, 0, string.Format(R.AddressIsNotCoveredByZone, "Mira 7") };
        }

        [Theory]
        [MemberData(nameof(Rejects))]
        public void CheckIfDeliveryAllowed_RejectsWithReason(string address, decimal sum, double hour, int day, string error)
        {
            var result = service.CheckIfDeliveryAllowed(Order(Restrictions(DeliveryRestrictionsMode.MANUALLY_DEFINED), address, sum, hour, day));

            Assert.False(result.Allow);
            Assert.Equal(error, result.Error);
        }

        [Fact]
        public void CheckIfDeliveryAllowed_CommonLimitsAndDeliveryCostNote()
        {
            var restrictions = Restrictions(DeliveryRestrictionsMode.MANUALLY_DEFINED);
            // With UseSameMinSum, the default minimum of 1000 also applies to North, whose item
            // sets none, so 800 is rejected.
            restrictions.UseSameMinSum = true;
            restrictions.DefaultMinSum = 1000m;
            Assert.Equal(R.SumIsLessThenMinimum, service.CheckIfDeliveryAllowed(Order(restrictions, "Mira 12")).Error);

            restrictions.UseSameMinSum = false;
            restrictions.UseSameWorkTimeInterval = true;
            // DefaultFrom 1200 with DefaultTo 120 makes the common window wrap past midnight. So
            // 14:00 is rejected, while hour 24.5, which is 00:30 the next day, is allowed.
            restrictions.DefaultFrom = 1200;
            restrictions.DefaultTo = 120;
            Assert.Equal(R.DeliveryTimeIsUnacceptable, service.CheckIfDeliveryAllowed(Order(restrictions, "Mira 12")).Error);
            Assert.True(service.CheckIfDeliveryAllowed(Order(restrictions, "Mira 12", hour: 24.5)).Allow);

            restrictions.UseSameWorkTimeInterval = false;
            restrictions.AddDeliveryServiceCost = true;
            // With AddDeliveryServiceCost, the rejection text is followed by a period, a new line
            // and the note that no delivery cost can be applied.
            Assert.Equal(string.Format(R.AddressIsNotCoveredByZone, "Mira 7") + "." + Environment.NewLine + R.DeliveryCostCannotBeApplied,
                service.CheckIfDeliveryAllowed(Order(restrictions, "Mira 7")).Error);
        }

        [Fact]
        public void CheckIfDeliveryAllowed_MapAnswers()
        {
            var restrictions = Restrictions(DeliveryRestrictionsMode.FROM_MAP);
            var notFound = service.CheckIfDeliveryAllowed(Order(restrictions, "Nowhere 1"));
            Assert.Equal(string.Format(R.AddressIsIncorrect, "Nowhere 1"), notFound.Error);

            var outside = service.CheckIfDeliveryAllowed(Order(restrictions, "Field 1"));
            Assert.Equal(string.Format(R.AddressIsNotCoveredByZone, "Field 1"), outside.Error);
            // An address outside every zone is still rejected, and the result carries its geocoded
            // location, here latitude 9 from the gazetteer.
            Assert.Equal(9d, outside.Location.Latitude);

            geocoder.GeocoderError = true;
            // A geocoding error lets the order through unless RejectOnGeocodingError is set.
            Assert.True(service.CheckIfDeliveryAllowed(Order(restrictions, "Mira 12")).Allow);
            restrictions.RejectOnGeocodingError = true;
            Assert.Equal(string.Format(R.GeocodingError, "Mira 12"), service.CheckIfDeliveryAllowed(Order(restrictions, "Mira 12")).Error);

            geocoder.Offline = true;
            // Being offline wins over the geocoding error: the order is allowed even with
            // RejectOnGeocodingError set, and the warning comes back in Error.
            var offline = service.CheckIfDeliveryAllowed(Order(restrictions, "Mira 12"));
            Assert.True(offline.Allow);
            Assert.Equal(R.CommunicationWithServerLostAttention, offline.Error);
        }

        [Fact]
        public void CheckIfDeliveryAllowed_WithoutZonesOrChecks()
        {
            var noZones = Restrictions(DeliveryRestrictionsMode.DO_NOT_USE);
            noZones.Restrictions.ForEach(i => i.Zone = null);
            // With zones unused, the items are tried by priority. At 09:00 the answer is North,
            // not the priority 1 Centre item, whose time window already turned down 10:30.
            var byPriority = service.CheckIfDeliveryAllowed(Order(noZones, "Mira 12", hour: 9));
            Assert.Equal(North, byPriority.DeliveryTerminalId);

            var selfService = Order(Restrictions(DeliveryRestrictionsMode.MANUALLY_DEFINED), "Mira 7", sum: 1m);
            selfService.IsCourierDelivery = false;
            selfService.SelfServiceDeliveryDuration = 15;
            // Even with sum 1 and the uncovered Mira 7, a self-service order gets Centre and the
            // 15 minutes from SelfServiceDeliveryDuration.
            var self = service.CheckIfDeliveryAllowed(selfService);
            Assert.Equal(Centre, self.DeliveryTerminalId);
            Assert.Equal(15, self.DeliveryDurationInMinutes);

            var disabled = Order(noZones, "Mira 7", sum: 1m);
            disabled.DisableCheckRestrictions = true;
            // With DisableCheckRestrictions set, an order for sum 1 at the uncovered Mira 7 is
            // allowed.
            Assert.True(service.CheckIfDeliveryAllowed(disabled).Allow);

            var notReplicated = Order(null, "Mira 7");
            Assert.Throws<NullReferenceException>(() => service.CheckIfDeliveryAllowed(notReplicated));
            // With IsReplicationConfigured, the missing restrictions are accepted and
            // OverrideTerminalDeliveryDurationInMinutes becomes the duration.
            notReplicated.IsReplicationConfigured = true;
            notReplicated.OverrideTerminalDeliveryDurationInMinutes = 50;
            Assert.Equal(50, service.CheckIfDeliveryAllowed(notReplicated).DeliveryDurationInMinutes);
        }

        [Fact]
        public void CheckIfDeliveryAllowed_ExternalAssignation()
        {
            var restrictions = Restrictions(DeliveryRestrictionsMode.DO_NOT_USE);
            restrictions.UseExternalAssignationService = true;

            // The external answer is used when it names the requested terminal: address id a5 and
            // its 40 minutes instead of Centre's 45.
            var assigned = service.CheckIfDeliveryAllowed(Order(restrictions, "Lenina 5", terminal: Centre));
            Assert.True(assigned.Allow);
            Assert.Equal("a5", assigned.AddressId);
            Assert.Equal(40, assigned.DeliveryDurationInMinutes);

            var other = service.CheckIfDeliveryAllowed(Order(restrictions, "Lenina 5", terminal: North));
            Assert.False(other.Allow);
            Assert.False(string.IsNullOrEmpty(other.Error));
            // An address the external service has no assignment for is allowed.
            Assert.True(service.CheckIfDeliveryAllowed(Order(restrictions, "Nowhere 1")).Allow);

            assignation.Failing = true;
            // A failing or offline service does not block the order: Allow stays true and Error
            // carries a warning. The offline warning takes precedence while Failing is still set.
            var failing = service.CheckIfDeliveryAllowed(Order(restrictions, "Lenina 5", terminal: North));
            Assert.True(failing.Allow);
            Assert.Equal(R.DeliveryExternalAssignationServiceError, failing.Error);
            assignation.Offline = true;
            var offline = service.CheckIfDeliveryAllowed(Order(restrictions, "Lenina 5", terminal: North));
            Assert.True(offline.Allow);
            Assert.Equal(R.CommunicationWithServerLostAttention, offline.Error);
        }

        [Fact]
        public void CalculateHash_ChangesWithOrderOnly()
        {
            var restrictions = Restrictions(DeliveryRestrictionsMode.MANUALLY_DEFINED);
            // Two separately built but equal requests hash alike, so the hash follows content; a
            // sum of 801 instead of 800 changes it.
            Assert.Equal(Order(restrictions, "Mira 12").CalculateHash(), Order(restrictions, "Mira 12").CalculateHash());
            Assert.NotEqual(Order(restrictions, "Mira 12").CalculateHash(), Order(restrictions, "Mira 12", sum: 801m).CalculateHash());
        }

        [Fact]
        public void GetAllowedRestrictions_ListsTerminalsByPriority()
        {
            var restrictions = Restrictions(DeliveryRestrictionsMode.FROM_MAP);
            // Widening North to longitude 1–3 makes it overlap Centre, so Lenina 5 lies in both
            // zones.
            geocoder.Zones["North"] = Square(1m, 1m, 2m, 3m);

            var response = service.GetAllowedRestrictions(Order(restrictions, "Lenina 5"));

            Assert.True(response.IsAllowed, response.Error);
            // Both allowed items come back in priority order, each with its own item's duration,
            // along with the geocoded location.
            Assert.Equal(new Guid?[] { Centre, North }, response.AllowedItems.Select(i => i.DeliveryTerminalId));
            Assert.Equal(new long[] { 45, 60 }, response.AllowedItems.Select(i => i.DeliveryDurationInMinutes));
            Assert.Equal(1.5d, response.Location.Latitude);
        }

        [Fact]
        public void GetAllowedRestrictions_Rejects()
        {
            var restrictions = Restrictions(DeliveryRestrictionsMode.FROM_MAP);
            Assert.Equal(string.Format(R.AddressIsIncorrect, "Nowhere 1"), service.GetAllowedRestrictions(Order(restrictions, "Nowhere 1")).Error);
            Assert.Equal(R.CannotFindDeliveryTerminalByDeliveryZone, service.GetAllowedRestrictions(Order(restrictions, "Field 1")).Error);
            Assert.Equal(R.MakeReplicationForGettingDeliveryRestrictions,
                service.GetAllowedRestrictions(new DeliveryRestrictionsRequest { IsReplicationConfigured = true }).Error);
            geocoder.Offline = true;
            Assert.Equal(R.CommunicationWithServerLostAttention, service.GetAllowedRestrictions(Order(restrictions, "Lenina 5")).Error);

            restrictions.Restrictions.ForEach(i => i.Zone = "");
            // With every zone name empty, the service throws BrarovoException instead of returning
            // an error, even while the geocoder is offline.
            Assert.Throws<BrarovoException>(() => service.GetAllowedRestrictions(Order(restrictions, "Lenina 5")));
        }

        [Fact]
        public void GetAllowedRestrictions_External()
        {
            var restrictions = Restrictions(DeliveryRestrictionsMode.DO_NOT_USE);
            restrictions.UseExternalAssignationService = true;

            var found = service.GetAllowedRestrictions(Order(restrictions, "Lenina 5"));
            Assert.Equal(Centre, Assert.Single(found.AllowedItems).DeliveryTerminalId);
            // An unassigned address gets the no-terminal message followed by a new line and
            // further text.
            Assert.StartsWith(R.CannotFindDeliveryTerminalByDeliveryZone + Environment.NewLine, service.GetAllowedRestrictions(Order(restrictions, "Nowhere 1")).Error);
            assignation.Offline = true;
            Assert.Equal(R.CommunicationWithServerLostAttention, service.GetAllowedRestrictions(Order(restrictions, "Lenina 5")).Error);
        }

        /// <summary>
        /// The arguments are city, street, house, building, index and format. Without a format the
        /// resource layout gives "City, Street, 5", with "/2" when a building is given, and "{4},
        /// {0}, {1} {2}" puts the index first. "{0} {7}" refers to a placeholder past the supplied
        /// values, and the result falls back to the resource layout.
        /// </summary>
        [Theory]
        [InlineData(null, null, "City, Street, 5")]
        [InlineData(null, "2", "City, Street, 5/2")]
        [InlineData("{4}, {0}, {1} {2}", null, "101000, City, Street 5")]
        [InlineData("{0} {7}", "2", "City, Street, 5/2")]
        public void GetAddressForGeocoding_UsesCustomOrResourceFormat(string format, string building, string expected)
        {
            Assert.Equal(expected, service.GetAddressForGeocoding("City", "Street", "5", building, "101000", format));
        }

        [Fact]
        public void IsExternalAssignationEnabled_CachesOnlyAnAnswer()
        {
            // An offline failure is not cached, so the next call asks again and gets true. That
            // answer stays for this instance even after the service is disabled, while a new
            // instance sees false.
            assignation.Offline = true;
            Assert.False(service.IsExternalAssignationEnabled());
            assignation.Offline = false;
            Assert.True(service.IsExternalAssignationEnabled());
            assignation.Enabled = false;
            Assert.True(service.IsExternalAssignationEnabled());
            Assert.False(new DeliveryRestrictionService(assignation, geocoder).IsExternalAssignationEnabled());
        }

        /// <summary>
        /// The rows use the specific number "12a" and the range 10 to 20, with both ends included
        /// (10 under ALL, 20 under EVEN). Only the exact listed text matches specific numbers, so
        /// 12 does not, and an empty house is in ALL only when unlimited. Unlimited lifts the upper
        /// bound, so odd 101 is included and even 100 is not; 12a counts for EVEN.
        /// </summary>
        [Theory]
        [InlineData(HousesRangeType.SPECIFIC_NUMBERS, false, "12a", true)]
        [InlineData(HousesRangeType.SPECIFIC_NUMBERS, false, "12", false)]
        [InlineData(HousesRangeType.ALL, true, "", true)]
        [InlineData(HousesRangeType.ALL, false, "", false)]
        [InlineData(HousesRangeType.ALL, false, "10", true)]
        [InlineData(HousesRangeType.ALL, false, "21", false)]
        [InlineData(HousesRangeType.EVEN, false, "12a", true)]
        [InlineData(HousesRangeType.EVEN, false, "20", true)]
        [InlineData(HousesRangeType.EVEN, false, "13", false)]
        [InlineData(HousesRangeType.EVEN, false, "9", false)]
        [InlineData(HousesRangeType.ODD, false, "11", true)]
        [InlineData(HousesRangeType.ODD, true, "101", true)]
        [InlineData(HousesRangeType.ODD, true, "100", false)]
        public void HousesRangeIncludes_Edges(HousesRangeType type, bool unlimited, string house, bool expected)
        {
            Assert.Equal(expected, service.HousesRangeIncludes(type, new[] { "12a" }, unlimited, 10, 20, house));
        }

        [Fact]
        public void LocalResources_ReadFromEmbeddedResx()
        {
            foreach (var property in typeof(DeliveryRestrictionsLocalResources).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                // Each value must differ from its property name and must format with four empty
                // arguments without a FormatException, which keeps placeholders within {0} to {3}.
                var value = (string)property.GetValue(null);
                Assert.NotEqual(property.Name, value);
                string.Format(value, "", "", "", "");
            }
        }
    }
}
