/*
 * Gives two localized payment system prompts, one for choosing an activation product and one
 * hinting to slide a card, each read by key through a Localizer built once.
 */
using System.Reflection;
using Brarovo.Framework.Localization;

namespace Brarovo.Front.Localization.Resources
{
    public static class PaymentSystemLocalResources
    {

        /// <summary>
        /// This base name points at the shared PaymentSystem resources, not at the Jetton
        /// resources.
        /// </summary>
        private static readonly Localizer Localizer = Localizer.Create(
            "PaymentSystemLocalResources.resx", 
            "Brarovo.Front.PaymentSystem.Resources.PaymentSystemLocalResources", 
            Assembly.GetExecutingAssembly());

        public static string ChooseActivationProduct
        {
	        get { return Localizer.GetStringFromResources("ChooseActivationProduct"); }
        }

        public static string HintSlideCard
        {
	        get { return Localizer.GetStringFromResources("HintSlideCard"); }
        }
    }
}
