/*
 * Holds the state that the card popup's view, controller and validator share. Title, operation
 * code, card label and the two visibility flags are WPF dependency properties, accessed through
 * GetValue and SetValue. The swiped card is kept in a plain field, and the amount is read from the
 * number input model. The label starts as the localized swipe-card hint and keeps it until a card
 * is read.
 */
using System.Windows;
using Brarovo.Front.Common.Ui.MvcFramework;
using Brarovo.Front.Common.Ui.MvcFramework.ModelInterfaces.ValueInput;
using Brarovo.Front.Localization.Resources;
using Brarovo.Framework.Common.CardProcessor;

namespace Brarovo.CashServer.PaymentSystem.Jetton.UI
{
    /// <summary>
    /// View model для карточки лояльности
    /// </summary>
    public sealed class CardDialogModel : ModelBase<CardDialogModel>
    {
        public bool IsSumVisibile
        {
            get { return (bool)GetValue(IsSumVisibileProperty); }
            set { SetValue(IsSumVisibileProperty, value); }
        }

        internal static readonly DependencyProperty OperationCodeProperty =
            DependencyProperty.Register("OperationCode", typeof(string), typeof(CardDialogModel), new UIPropertyMetadata(""));

        internal static readonly DependencyProperty CardInfoLabelProperty =
            DependencyProperty.Register(@"CardInfoLabel", typeof (string), typeof (CardDialogModel), new UIPropertyMetadata(PaymentSystemLocalResources.HintSlideCard));

        internal static readonly DependencyProperty IsOperationCodeVisibileProperty =
           DependencyProperty.Register("IsOperationCodeVisibility", typeof(bool), typeof(CardDialogModel));

        public bool IsOperationCodeVisibile
        {
            get { return (bool)GetValue(IsOperationCodeVisibileProperty); }
            set { SetValue(IsOperationCodeVisibileProperty, value); }
        }

        internal static readonly DependencyProperty IsSumVisibileProperty =
            DependencyProperty.Register("SumVisibility", typeof(bool), typeof(CardDialogModel));

        public string CardDialogTitle
        {
            get { return (string)GetValue(CardDialogTitleProperty); }
            set { SetValue(CardDialogTitleProperty, value); }
        }

        internal static readonly DependencyProperty CardDialogTitleProperty =
			DependencyProperty.Register("CardDialogTitle", typeof(string), typeof(CardDialogModel),
				new PropertyMetadata(string.Empty));

        /// <summary>
        /// CardDialogScreenState.Enter assigns this before the view is created. Sum reads through
        /// it, so reading Sum before then throws a NullReferenceException.
        /// </summary>
        public INumberValueInputModel InputValue { get; set; }
        
        public string OperationCode
        {
            get { return (string)GetValue(OperationCodeProperty); }
            set { SetValue(OperationCodeProperty, value); }
        }
        
        public decimal Sum
        {
            get { return InputValue.DecimalValue; }
        }
				
		private ICardInfo card;
		/// <summary>
		/// This is a plain field, not a dependency property, so setting it raises no change
		/// notification. The controller sets it on each swipe, replacing the previous card.
		/// </summary>
		public ICardInfo Card
		{
			get { return card; }
			set { card = value; }
		}

        public string CardInfoLabel
        {
            get { return (string)GetValue(CardInfoLabelProperty); }
            set { SetValue(CardInfoLabelProperty, value); }
        }

        /// <summary>
        /// Создает новую модель для карточки лояльности
        /// </summary>
        public CardDialogModel(string title)
        {
            // Only the title is set here; InputValue stays null until the screen state assigns it.
            CardDialogTitle = title;
        }
    }
}
