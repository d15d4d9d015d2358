using System;
using System.Collections.Generic;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;

namespace Brarovo.Front.DeliveryRestrictions.Restrictions
{
	//Запрос разрешённых для адреса складов
	class DeliveryRestrictionsRequest
	{
		//Ограничения доставки (нет, пока не выполнена репликация)
		[CanBeNull]
		internal IDeliveryRestrictions DeliveryRestrictions { get; set; }

		//Признак настроенной репликации
		internal bool IsReplicationConfigured { get; set; }

		//Адрес доставки
		[CanBeNull]
		internal AssignationAddress DeliveryAddress { get; set; }

		//Длительность доставки, заменяющая длительность терминала
		internal long? OverrideTerminalDeliveryDurationInMinutes { get; set; }

		//Признак курьерской доставки (иначе самовывоз)
		internal bool IsCourierDelivery { get; set; }

		//Длительность самовывоза
		internal long SelfServiceDeliveryDuration { get; set; }

		//Время доставки
		internal DateTime DeliveryDate { get; set; }

		//Сумма заказа
		internal decimal DeliverySum { get; set; }

		//Сумма скидки
		internal decimal DiscountSum { get; set; }

		//Координаты заказа, указанные на карте
		[CanBeNull]
		internal OrderLocation OrderLocation { get; set; }

		//Доставка
		internal Guid? DeliveryId { get; set; }

		//Заказ
		internal Guid? OrderId { get; set; }

		//Позиции заказа
		[CanBeNull]
		internal IEnumerable<AssignationOrderItem> OrderItems { get; set; }
	}
}
