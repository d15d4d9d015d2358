// Stand-in for the XAML compiler's output for JettonPageView.xaml (obj/…/JettonPageView.g.cs on Windows):
// the view's base class, its named elements and InitializeComponent. The markup itself is WPF and is not built here.
namespace Brarovo.CashServer.PaymentSystem.Jetton.UI
{
    using System.Windows.Controls;

    public partial class JettonPageView : Brarovo.Front.Common.Ui.MvcFramework.View
    {
        internal StackPanel tbGuestVisitOperations;
        internal Button btnGuestCame;
        internal Button btnGuestLeft;

        public void InitializeComponent()
        {
        }
    }
}
