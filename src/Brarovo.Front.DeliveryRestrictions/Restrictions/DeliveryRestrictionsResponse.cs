using System.Collections.Generic;
using System.Linq;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;

namespace Brarovo.Front.DeliveryRestrictions.Restrictions
{
	//Ответ на запрос разрешённых для адреса складов
	sealed class DeliveryRestrictionsResponse
	{
		//Признак того, что доставка разрешена
		internal bool IsAllowed { get; }

		//Разрешённые склады по приоритету
		[NotNull]
		internal IList<AllowedItemWithDuration> AllowedItems { get; }

		//Причина отказа
		[CanBeNull]
		internal string Error { get; }

		//Идентификатор адреса во внешнем сервисе
		[CanBeNull]
		internal string AddressId { get; }

		//Координаты
		[CanBeNull]
		internal OrderLocation Location { get; }

		//Конструктор
		DeliveryRestrictionsResponse(bool isAllowed, IList<AllowedItemWithDuration> allowedItems, string error, string addressId, OrderLocation location)
		{
			IsAllowed = isAllowed;
			AllowedItems = allowedItems;
			Error = error;
			AddressId = addressId;
			Location = location;
		}

		//Разрешить доставку указанными складами
		[NotNull]
		internal static DeliveryRestrictionsResponse Allow([NotNull] IEnumerable<AllowedItemWithDuration> items, [CanBeNull] OrderLocation location)
		{
			// The items are copied into a new list in their given order, so later changes to the
			// source are not seen.
			return new DeliveryRestrictionsResponse(true, items.ToList(), null, null, location);
		}

		//Отказать в доставке
		[NotNull]
		internal static DeliveryRestrictionsResponse Reject([NotNull] string error, [CanBeNull] string addressId = null, [CanBeNull] OrderLocation location = null)
		{
			// A rejection always carries an empty, non-null list, so AllowedItems can be
			// enumerated without a null check.
			return new DeliveryRestrictionsResponse(false, new AllowedItemWithDuration[0], error, addressId, location);
		}
	}
}
