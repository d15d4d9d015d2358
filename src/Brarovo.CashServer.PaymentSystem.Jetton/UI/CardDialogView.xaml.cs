/*
 * Code-behind for the card popup view. Its OK handler passes the click through
 * Events.RaiseBraratroCardViewOk to the event that CardDialogController handles.
 */
using Brarovo.Front.Common.Ui.MvcFramework;
using System.Windows;
using Brarovo.Front.Localization.Resources;

namespace Brarovo.CashServer.PaymentSystem.Jetton.UI
{
	/// <summary>
	/// Interaction logic for CardDialogView.xaml
	/// </summary>
	public sealed partial class CardDialogView : View
	{
		public CardDialogView()
		{
			InitializeComponent();
		}

		private void OnBraratroCardViewOk(object sender, RoutedEventArgs e)
		{
			Events.RaiseBraratroCardViewOk(sender, e);
		}
	}
}
