/*
 * Exposes the Jetton payment system's localized texts as static read-only properties. Each
 * property reads one key through a single Localizer shared by the class.
 */
using System.Reflection;
using Brarovo.Framework.Localization;

namespace Brarovo.Front.Localization.Resources
{
    public static class JettonLocalResources
    {

        /// <summary>
        /// Built once from the resx file name, the resource base name and the executing assembly;
        /// every property below reads through this instance.
        /// </summary>
        private static readonly Localizer Localizer = Localizer.Create(
            "JettonLocalResources.resx", 
            "Brarovo.Front.PaymentSystem.Jetton.Resources.JettonLocalResources", 
            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Keys are literal strings and are not derived from property names, so renaming a property
        /// leaves its lookup unchanged, while renaming a key needs the same change in the resx
        /// file.
        /// </summary>
        public static string BalanceErrorTextOk
        {
	        get { return Localizer.GetStringFromResources("BalanceErrorTextOk"); }
        }

        /// <summary>
        /// Each getter performs a lookup on every read, and this class keeps no cached copy.
        /// </summary>
        public static string CardActivationError
        {
	        get { return Localizer.GetStringFromResources("CardActivationError"); }
        }

        /// <summary>
        /// The key ends in Format and the getter returns the text unformatted; any filling of
        /// placeholders is left to the caller.
        /// </summary>
        public static string CategoriesAndCombinablePaymentErrorFormat
        {
	        get { return Localizer.GetStringFromResources("CategoriesAndCombinablePaymentErrorFormat"); }
        }

        public static string CategoryConfigUpdated
        {
	        get { return Localizer.GetStringFromResources("CategoryConfigUpdated"); }
        }

        /// <summary>
        /// Like ServiceFailedErrorTemplate, this Template key is returned exactly as the lookup
        /// yields it.
        /// </summary>
        public static string ConnectionFailedErrorTemplate
        {
	        get { return Localizer.GetStringFromResources("ConnectionFailedErrorTemplate"); }
        }

        /// <summary>
        /// This is the first of eight DialogTitle keys, one per operation: Activation, Check,
        /// Coming, Deactivation, Leaving, Replenishment, VoidTransaction and Payment.
        /// </summary>
        public static string DialogTitleActivation
        {
	        get { return Localizer.GetStringFromResources("DialogTitleActivation"); }
        }

        public static string DialogTitleCheck
        {
	        get { return Localizer.GetStringFromResources("DialogTitleCheck"); }
        }

        public static string DialogTitleComing
        {
	        get { return Localizer.GetStringFromResources("DialogTitleComing"); }
        }

        public static string DialogTitleDeactivation
        {
	        get { return Localizer.GetStringFromResources("DialogTitleDeactivation"); }
        }

        public static string DialogTitleLeaving
        {
	        get { return Localizer.GetStringFromResources("DialogTitleLeaving"); }
        }

        public static string DialogTitleReplenishment
        {
	        get { return Localizer.GetStringFromResources("DialogTitleReplenishment"); }
        }

        public static string DialogTitleVoidTransaction
        {
	        get { return Localizer.GetStringFromResources("DialogTitleVoidTransaction"); }
        }

        public static string DialogTitlePayment
        {
	        get { return Localizer.GetStringFromResources("DialogTitlePayment"); }
        }

        /// <summary>
        /// ErrorCannotActivateSelf and ErrorCannotReplenishSelf form a pair and differ only in the
        /// operation they name.
        /// </summary>
        public static string ErrorCannotActivateSelf
        {
	        get { return Localizer.GetStringFromResources("ErrorCannotActivateSelf"); }
        }

        public static string ErrorCannotReplenishSelf
        {
	        get { return Localizer.GetStringFromResources("ErrorCannotReplenishSelf"); }
        }

        /// <summary>
        /// ErrorConfig opens the configuration error group, which also holds ErrorConfigTitle and
        /// ErrorConfigZeroReplenishPrice.
        /// </summary>
        public static string ErrorConfig
        {
	        get { return Localizer.GetStringFromResources("ErrorConfig"); }
        }

        /// <summary>
        /// Eight ErrorConfigNo keys follow, each named after one missing setting: activation
        /// cooking place, activation products, cafe session, organization id, payment system,
        /// payment type, replenish cooking place and replenish product.
        /// </summary>
        public static string ErrorConfigNoActivationCookingPlace
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoActivationCookingPlace"); }
        }

        public static string ErrorConfigNoActivationProducts
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoActivationProducts"); }
        }

        public static string ErrorConfigNoCafeSession
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoCafeSession"); }
        }

        public static string ErrorConfigNoOrganizationId
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoOrganizationId"); }
        }

        public static string ErrorConfigNoPaymentSystem
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoPaymentSystem"); }
        }

        public static string ErrorConfigNoPaymentType
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoPaymentType"); }
        }

        public static string ErrorConfigNoReplenishCookingPlace
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoReplenishCookingPlace"); }
        }

        public static string ErrorConfigNoReplenishProduct
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoReplenishProduct"); }
        }

        public static string ErrorConfigTitle
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigTitle"); }
        }

        public static string ErrorConfigZeroReplenishPrice
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigZeroReplenishPrice"); }
        }

        public static string ErrorReplenishmentSum
        {
	        get { return Localizer.GetStringFromResources("ErrorReplenishmentSum"); }
        }

        /// <summary>
        /// GuestCame and GuestLeft each come as three keys: a plain one plus WithEndDate and
        /// WithVisitsCount variants. The spelling Successfull is part of each key and must match
        /// the resx entry.
        /// </summary>
        public static string GuestCameSuccessfull
        {
	        get { return Localizer.GetStringFromResources("GuestCameSuccessfull"); }
        }

        public static string GuestCameSuccessfullWithEndDate
        {
	        get { return Localizer.GetStringFromResources("GuestCameSuccessfullWithEndDate"); }
        }

        public static string GuestCameSuccessfullWithVisitsCount
        {
	        get { return Localizer.GetStringFromResources("GuestCameSuccessfullWithVisitsCount"); }
        }

        public static string GuestLeftSuccessfull
        {
	        get { return Localizer.GetStringFromResources("GuestLeftSuccessfull"); }
        }

        public static string GuestLeftSuccessfullWithEndDate
        {
	        get { return Localizer.GetStringFromResources("GuestLeftSuccessfullWithEndDate"); }
        }

        public static string GuestLeftSuccessfullWithVisitsCount
        {
	        get { return Localizer.GetStringFromResources("GuestLeftSuccessfullWithVisitsCount"); }
        }

        public static string IncorrectCardSlided
        {
	        get { return Localizer.GetStringFromResources("IncorrectCardSlided"); }
        }

        public static string InfoCardDeactivated
        {
	        get { return Localizer.GetStringFromResources("InfoCardDeactivated"); }
        }

        public static string InfoCheckProcessed
        {
	        get { return Localizer.GetStringFromResources("InfoCheckProcessed"); }
        }

        /// <summary>
        /// InfoOperationCancelled and OperationCancelled are separate keys and can hold different
        /// texts.
        /// </summary>
        public static string InfoOperationCancelled
        {
	        get { return Localizer.GetStringFromResources("InfoOperationCancelled"); }
        }

        public static string NoUsesLeftError
        {
	        get { return Localizer.GetStringFromResources("NoUsesLeftError"); }
        }

        public static string OperationCancelled
        {
	        get { return Localizer.GetStringFromResources("OperationCancelled"); }
        }

        public static string PaymentItemError
        {
	        get { return Localizer.GetStringFromResources("PaymentItemError"); }
        }

        /// <summary>
        /// Five Process keys follow: Check, Deactivation, GuestComing, GuestLeaving and
        /// VoidTransaction.
        /// </summary>
        public static string ProcessCheck
        {
	        get { return Localizer.GetStringFromResources("ProcessCheck"); }
        }

        public static string ProcessDeactivation
        {
	        get { return Localizer.GetStringFromResources("ProcessDeactivation"); }
        }

        public static string ProcessGuestComing
        {
	        get { return Localizer.GetStringFromResources("ProcessGuestComing"); }
        }

        public static string ProcessGuestLeaving
        {
	        get { return Localizer.GetStringFromResources("ProcessGuestLeaving"); }
        }

        public static string ProcessVoidTransaction
        {
	        get { return Localizer.GetStringFromResources("ProcessVoidTransaction"); }
        }

        /// <summary>
        /// ServiceFailedErrorTemplate, ServiceTimeoutError and UnknownServiceFailedError are three
        /// distinct keys for service failures.
        /// </summary>
        public static string ServiceFailedErrorTemplate
        {
	        get { return Localizer.GetStringFromResources("ServiceFailedErrorTemplate"); }
        }

        public static string ServiceTimeoutError
        {
	        get { return Localizer.GetStringFromResources("ServiceTimeoutError"); }
        }

        public static string UnableToFindOperationMessage
        {
	        get { return Localizer.GetStringFromResources("UnableToFindOperationMessage"); }
        }

        /// <summary>
        /// UnknownExceptionError and UnknownServiceFailedError are the two keys whose names mark a
        /// failure of unknown kind.
        /// </summary>
        public static string UnknownExceptionError
        {
	        get { return Localizer.GetStringFromResources("UnknownExceptionError"); }
        }

        public static string UnknownServiceFailedError
        {
	        get { return Localizer.GetStringFromResources("UnknownServiceFailedError"); }
        }
    }
}
