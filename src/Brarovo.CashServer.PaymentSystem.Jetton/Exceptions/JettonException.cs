using System;
using Brarovo.Framework.Common;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Exceptions
{
    /// <summary>
    /// Ошибка операции braratroCard с сообщением для пользователя.
    /// </summary>
    [Serializable]
    public class JettonException : BrarovoException
    {
        /// <summary>
        /// The message is meant for the user, so it should be localized text.
        /// </summary>
        public JettonException(string message) : base(message) { }

        public JettonException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Плагин не настроен: сообщение о первой найденной проблеме настройки.
    /// </summary>
    [Serializable]
    public class JettonAvailabilityException : BrarovoException
    {
        /// <summary>
        /// Thrown by CheckAvailabilityThrow with the first configuration problem found.
        /// </summary>
        public JettonAvailabilityException(string message) : base(message) { }
    }
}
