using System;

namespace Brarovo.Front.DeliveryRestrictions.Exceptions
{
	//Нет связи с сервисом
	[Serializable]
	public class ServiceConnectionException : ServiceException
	{
		//Конструктор
		public ServiceConnectionException(string message, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
