using System;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;

namespace Brarovo.Front.DeliveryRestrictions.Restrictions
{
	//Результат проверки заказа на соответствие условиям доставки
	sealed class CheckConditionResult
	{
		//Признак того, что доставка разрешена
		internal bool Allow { get; }

		//Причина отказа, либо предупреждение при разрешённой доставке
		[CanBeNull]
		internal string Error { get; }

		//Длительность доставки
		internal long DeliveryDurationInMinutes { get; }

		//Доставочный терминал
		internal Guid? DeliveryTerminalId { get; }

		//Идентификатор адреса во внешнем сервисе
		[CanBeNull]
		internal string AddressId { get; }

		//Координаты
		[CanBeNull]
		internal OrderLocation Location { get; set; }

		//Хэш запроса, по которому выполнена проверка
		[CanBeNull]
		internal string DeliveryRestrictionsRequestHash { get; set; }

		//Конструктор
		CheckConditionResult(bool allow, string error, long deliveryDurationInMinutes, Guid? deliveryTerminalId, string addressId, OrderLocation location)
		{
			// Location and the request hash stay settable after construction; every factory below
			// leaves the hash null.
			Allow = allow;
			Error = error;
			DeliveryDurationInMinutes = deliveryDurationInMinutes;
			DeliveryTerminalId = deliveryTerminalId;
			AddressId = addressId;
			Location = location;
		}

		//Разрешить доставку (с предупреждением, если оно есть)
		[NotNull]
		internal static CheckConditionResult CreateAllow(long deliveryDurationInMinutes, [CanBeNull] string warning = null)
		{
			// No terminal, address or location is attached; a non-null warning travels in Error
			// while Allow stays true.
			return new CheckConditionResult(true, warning, deliveryDurationInMinutes, null, null, null);
		}

		//Разрешить доставку складом
		[NotNull]
		internal static CheckConditionResult CreateAllow([NotNull] IDeliveryRestrictionItem item, long deliveryDurationInMinutes)
		{
			// Only the item's terminal is taken; Error, address and location are always null here.
			return new CheckConditionResult(true, null, deliveryDurationInMinutes, item.DeliveryTerminalId, null, null);
		}

		//Разрешить доставку терминалом, назначенным внешним сервисом
		[NotNull]
		internal static CheckConditionResult CreateAllow(Guid? deliveryTerminalId, long deliveryDurationInMinutes, [CanBeNull] string addressId, [CanBeNull] OrderLocation location)
		{
			return new CheckConditionResult(true, null, deliveryDurationInMinutes, deliveryTerminalId, addressId, location);
		}

		//Отказать в доставке
		[NotNull]
		internal static CheckConditionResult Reject([CanBeNull] string error, long deliveryDurationInMinutes, [CanBeNull] string addressId = null, [CanBeNull] OrderLocation location = null)
		{
			// Terminal is always null on rejection, while address and location are kept as passed.
			return new CheckConditionResult(false, error, deliveryDurationInMinutes, null, addressId, location);
		}
	}
}
