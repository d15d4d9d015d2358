using System.Windows;

namespace Brarovo.CashServer.PaymentSystem.Jetton.UI
{
    /// <summary>
    /// События представлений braratroCard.
    /// </summary>
    public static class Events
    {
        /// <summary>Нажата кнопка OK диалога карты.</summary>
        public static event RoutedEventHandler BraratroCardViewOk;

        /// <summary>
        /// With no subscriber, for example when no card dialog is open, raising the event does
        /// nothing.
        /// </summary>
        internal static void RaiseBraratroCardViewOk(object sender, RoutedEventArgs e) => BraratroCardViewOk?.Invoke(sender, e);
    }
}
