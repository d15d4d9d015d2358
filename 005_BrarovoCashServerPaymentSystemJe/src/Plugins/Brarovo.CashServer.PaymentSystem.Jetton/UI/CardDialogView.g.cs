// Stand-in for the XAML compiler's output for CardDialogView.xaml (obj/…/CardDialogView.g.cs on Windows):
// its named elements and InitializeComponent. The markup is WPF and is not built here.
namespace Brarovo.CashServer.PaymentSystem.Jetton.UI
{
    using System.Windows.Controls.Primitives;

    public sealed partial class CardDialogView
    {
        internal ToggleButton chkKeyboard;

        public void InitializeComponent()
        {
        }
    }
}
