/*
 * Code-behind for the card payment page. It keeps the controller given to SetController and
 * forwards each button click to the matching controller method, while the back button navigates
 * through the shared view manager. SetController also collapses the guest came and guest left
 * buttons when their service ids are unset in the config, and collapses the guest visit group when
 * both are unset. SetController has to run before any controller-backed button is clicked, because
 * those handlers use the controller field.
 */
namespace Brarovo.CashServer.PaymentSystem.Jetton.UI
{
    using System.Windows;
    using System.Windows.Controls;

    using Brarovo.Front.Common.Ui.MvcFramework;
    using Brarovo.Framework.Common;

    /// <summary>
    /// Логика взаимодействия для JettonPageView.xaml
    /// </summary>
    public partial class JettonPageView
    {
        /// <summary>
        /// This field is assigned only in SetController and stays null until then.
        /// </summary>
        private JettonPageController controller;

        public JettonPageView()
        {
            InitializeComponent();
        }

        /// <summary> Установить контроллер </summary>
        public void SetController(JettonPageController pageController)
        {
            controller = pageController;
            
            // Visibility is computed only when the controller is set, so config changes take
            // effect on the next call to SetController.
            var isGuestLeftServiceIdNotSet = JettonConfig.Instance.GuestLeftServiceId.IsNullOrEmpty();
            var isGuestCameServiceIdNotSet = JettonConfig.Instance.GuestCameServiceId.IsNullOrEmpty();

            btnGuestCame.Visibility = isGuestCameServiceIdNotSet ? Visibility.Collapsed : Visibility.Visible;
            btnGuestLeft.Visibility = isGuestLeftServiceIdNotSet ? Visibility.Collapsed : Visibility.Visible;
            // For example, if only GuestCameServiceId is set, the group and the came button are
            // shown and the left button is collapsed.
            tbGuestVisitOperations.Visibility = isGuestLeftServiceIdNotSet && isGuestCameServiceIdNotSet ? Visibility.Collapsed : Visibility.Visible;
        }

        #region UI event handlers

        private void btnAddMoney_Click(object sender, RoutedEventArgs e)
        {
            controller.ReplenishCardDialog();
        }

        private void btnVoidTransaction_Click(object sender, RoutedEventArgs e)
        {
            controller.VoidTransactionDialog();
        }
        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            controller.ActivateCardDialog();
        }

        private void btnUpdateCategoryConfig_Click(object sender, RoutedEventArgs e)
        {
            controller.UpdateCategoryConfig();
        }

        private void btnDeactivate_Click(object sender, RoutedEventArgs e)
        {
            controller.DeactivateCardDialog();
        }

        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            controller.CheckCardDialog();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Back does not use the controller, so it works even before SetController has been
            // called.
            Front.Controllers.Core.Controller.ViewManager.NavigateBackSafe();
        }

        /// <summary> Обработка нажатия кнопки гость пришел </summary>
        private void btnGuestCame_Click(object sender, RoutedEventArgs e)
        {
            controller.GuestCameDialog();
        }

        /// <summary> Обработка нажатия кнопки гость ушел </summary>
        private void btnGuestLeft_Click(object sender, RoutedEventArgs e)
        {
            controller.GuestLeftDialog();
        }
        #endregion
    }
}
