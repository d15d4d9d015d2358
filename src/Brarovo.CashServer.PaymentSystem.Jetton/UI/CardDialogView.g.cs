// Stand-in for the XAML compiler's output for CardDialogView.xaml (obj/…/CardDialogView.g.cs on Windows):
// its InitializeComponent. The markup is WPF and is not built here.
namespace Brarovo.CashServer.PaymentSystem.Jetton.UI
{
    public sealed partial class CardDialogView
    {
        public void InitializeComponent()
        {
        }
    }
}
