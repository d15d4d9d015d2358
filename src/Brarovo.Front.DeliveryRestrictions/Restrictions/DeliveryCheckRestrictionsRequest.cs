using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Brarovo.Common.Services.DeliveryServices.Restrictions;

namespace Brarovo.Front.DeliveryRestrictions.Restrictions
{
	//Запрос проверки заказа на соответствие условиям доставки
	sealed class DeliveryCheckRestrictionsRequest : DeliveryRestrictionsRequest
	{
		//Признак отключенной проверки ограничений
		internal bool DisableCheckRestrictions { get; set; }

		//Ресторан
		internal Guid DepartmentId { get; set; }

		//Выбранный доставочный терминал
		internal Guid? DeliveryTerminalId { get; set; }

		//Хэш данных заказа, от которых зависит результат проверки
		internal string CalculateHash()
		{
			// Each value is followed by '|', so a null value (Convert.ToString gives "") still
			// takes its own slot and neighbours cannot run together.
			var text = new StringBuilder();
			Append(text, IsCourierDelivery, DeliveryDate.ToString("o", CultureInfo.InvariantCulture), DeliverySum, DiscountSum,
				DepartmentId, DeliveryTerminalId, DisableCheckRestrictions);
			if (DeliveryAddress != null)
			{
				Append(text, DeliveryAddress.Raw, DeliveryAddress.StreetId, DeliveryAddress.Index, DeliveryAddress.House);
			}
			// Items are hashed in the given order, so the same items reordered give another hash;
			// a null list counts as empty.
			foreach (var item in (OrderItems ?? Enumerable.Empty<AssignationOrderItem>()))
			{
				Append(text, item.ProductId, item.Amount);
			}
			using (var sha = SHA256.Create())
			{
				var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text.ToString()));
				// Lower-case hex of the 32-byte SHA-256 digest, always 64 characters.
				return string.Concat(hash.Select(b => b.ToString("x2")));
			}
		}

		static void Append(StringBuilder text, params object[] values)
		{
			foreach (var value in values)
			{
				text.Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append('|');
			}
		}
	}
}
