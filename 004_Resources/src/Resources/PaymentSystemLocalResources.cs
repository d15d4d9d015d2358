using System.Reflection;
using Brarovo.Framework.Localization;

namespace Brarovo.Front.Localization.Resources
{
    public static class PaymentSystemLocalResources
    {

        private static readonly Localizer Localizer = Localizer.Create(
            "PaymentSystemLocalResources.resx", 
            "Brarovo.Front.PaymentSystem.Resources.PaymentSystemLocalResources", 
            Assembly.GetExecutingAssembly());

        /// <summary>Выбор продукта активации</summary>
        public static string ChooseActivationProduct
        {
	        get { return Localizer.GetStringFromResources("ChooseActivationProduct"); }
        }

        /// <summary>Подсказка: прокатайте карту</summary>
        public static string HintSlideCard
        {
	        get { return Localizer.GetStringFromResources("HintSlideCard"); }
        }
    }
}
