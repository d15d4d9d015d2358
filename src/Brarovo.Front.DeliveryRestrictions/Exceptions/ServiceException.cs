using System;
using Brarovo.Framework.Common;

namespace Brarovo.Front.DeliveryRestrictions.Exceptions
{
	//Ошибка на стороне сервиса (назначения доставок, определения координат)
	[Serializable]
	public class ServiceException : BrarovoException
	{
		//Конструктор
		public ServiceException(string message, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
