using System;

namespace Brarovo.Front.DeliveryRestrictions.Restrictions
{
	//Разрешённый для доставки склад с длительностью доставки
	sealed class AllowedItemWithDuration
	{
		//Доставочный терминал
		internal Guid? DeliveryTerminalId { get; }

		//Ресторан
		internal Guid? DepartmentId { get; }

		//Длительность доставки
		internal long DeliveryDurationInMinutes { get; }

		//Приоритет
		internal int Priority { get; }

		//Конструктор
		internal AllowedItemWithDuration(Guid? deliveryTerminalId, Guid? departmentId, long deliveryDurationInMinutes, int priority)
		{
			// Both identifiers may be null and are stored as given; nothing here checks that at
			// least one is set.
			DeliveryTerminalId = deliveryTerminalId;
			DepartmentId = departmentId;
			DeliveryDurationInMinutes = deliveryDurationInMinutes;
			Priority = priority;
		}
	}
}
