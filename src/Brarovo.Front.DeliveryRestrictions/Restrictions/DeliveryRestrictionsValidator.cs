/*
 * Checks an order against delivery restrictions, using either the shared defaults (item is null)
 * or one restriction item. The checks cover the day of the week, the time window and the minimum
 * courier sum, and the class also picks the items whose zones match. FitToDate and CheckMinSum
 * return a CheckConditionResult that carries the delivery duration whether they allow or reject,
 * so a caller can run both checks per item. The UseSame flags on the restrictions decide whether
 * the shared value or the item's own value applies. FitToInterval is the shared time-window test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Framework.Attributes.JetBrains;
using Brarovo.Front.Localization.Resources;

namespace Brarovo.Front.DeliveryRestrictions.Restrictions
{
	//Проверка заказа на соответствие ограничениям доставки (общим или склада)
	sealed class DeliveryRestrictionsValidator
	{
		const int MinutesInDay = 24 * 60;

		//Проверить день недели и время доставки; item == null - проверка общих ограничений
		[NotNull]
		internal CheckConditionResult FitToDate([NotNull] IDeliveryRestrictions restrictions, [CanBeNull] IDeliveryRestrictionItem item, DateTime deliveryDate, long deliveryDurationInMinutes)
		{
			if (restrictions == null) throw new ArgumentNullException("restrictions");

			if (item == null)
			{
				// With no item, only the shared interval is tested, and only when
				// UseSameWorkTimeInterval is set; otherwise the general check allows.
				return restrictions.UseSameWorkTimeInterval && !FitToInterval(restrictions.DefaultFrom, restrictions.DefaultTo, deliveryDate, deliveryDurationInMinutes)
					? CheckConditionResult.Reject(DeliveryRestrictionsLocalResources.DeliveryTimeIsUnacceptable, deliveryDurationInMinutes)
					: CheckConditionResult.CreateAllow(deliveryDurationInMinutes);
			}
			// WeekMap is a bitmask indexed by DayOfWeek with Sunday as bit 0, so a Wednesday (3)
			// tests bit value 8.
			if (!restrictions.UseSameRestrictionsOnAllWeek && (item.WeekMap & (1 << (int)deliveryDate.DayOfWeek)) == 0)
			{
				return CheckConditionResult.Reject(DeliveryRestrictionsLocalResources.DayOfTheWeekIsUnacceptable, deliveryDurationInMinutes);
			}
			// The item's own interval is tested only when the shared interval is off; otherwise
			// the item == null call covers time.
			if (!restrictions.UseSameWorkTimeInterval && !FitToInterval(item.From, item.To, deliveryDate, deliveryDurationInMinutes))
			{
				return CheckConditionResult.Reject(
					string.Format(DeliveryRestrictionsLocalResources.DeliveryTimeIsUnacceptableToRestrictionItem, item.Zone),
					deliveryDurationInMinutes);
			}
			return CheckConditionResult.CreateAllow(deliveryDurationInMinutes);
		}

		//Проверить минимальную сумму заказа (только для курьерской доставки)
		[NotNull]
		internal CheckConditionResult CheckMinSum([NotNull] IDeliveryRestrictions restrictions, [CanBeNull] IDeliveryRestrictionItem item, decimal sum, bool isCourierDelivery, long deliveryDurationInMinutes)
		{
			if (restrictions == null) throw new ArgumentNullException("restrictions");

			// If the shared minimum is off and item is null, minSum is null and no minimum
			// applies.
			var minSum = restrictions.UseSameMinSum ? restrictions.DefaultMinSum : item?.MinSum;
			if (isCourierDelivery && minSum.HasValue && sum < minSum.Value)
			{
				return CheckConditionResult.Reject(DeliveryRestrictionsLocalResources.SumIsLessThenMinimum, deliveryDurationInMinutes);
			}
			return CheckConditionResult.CreateAllow(deliveryDurationInMinutes);
		}

		//Найти склады, обслуживающие указанные зоны
		[NotNull]
		internal IEnumerable<IDeliveryRestrictionItem> FindItemsByZones([NotNull] IDeliveryRestrictions restrictions, [CanBeNull] IEnumerable<string> zones)
		{
			if (restrictions == null) throw new ArgumentNullException("restrictions");
			if (zones == null)
			{
				return new IDeliveryRestrictionItem[0];
			}
			var zoneNames = zones.ToArray();
			// Items with a null or empty Zone never match, even if zones contains an empty string.
			return restrictions.Restrictions.Where(r => !string.IsNullOrEmpty(r.Zone) && zoneNames.Contains(r.Zone)).ToArray();
		}

		//Приготовление (время доставки минус длительность) начинается не раньше from, доставка - не позже to;
		//to < from - интервал заканчивается после полуночи; границы в минутах от полуночи, отсутствующая не ограничивает
		static bool FitToInterval(int? from, int? to, DateTime deliveryDate, long deliveryDurationInMinutes)
		{
			// Fractional minutes are dropped, so 10:30:59 becomes 630.
			long time = (long)deliveryDate.TimeOfDay.TotalMinutes;
			long end = to ?? long.MaxValue;
			// Overnight window, e.g. from 1320 (22:00) and to 120 (02:00): end becomes 1560. A
			// delivery at 01:00 (60) becomes 1500, and with a 60-minute duration 1440 >= 1320 and
			// 1500 <= 1560, so it fits.
			if (from.HasValue && to.HasValue && to < from)
			{
				end += MinutesInDay;
				if (time < from)
				{
					time += MinutesInDay;
				}
			}
			// With no to, end stays long.MaxValue; it is only shifted when both bounds exist, so
			// it cannot overflow.
			return (!from.HasValue || time - deliveryDurationInMinutes >= from) && time <= end;
		}
	}
}
