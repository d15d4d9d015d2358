using System.Reflection;
using Brarovo.Framework.Localization;

namespace Brarovo.Front.Localization.Resources
{
    public static class JettonLocalResources
    {

        private static readonly Localizer Localizer = Localizer.Create(
            "JettonLocalResources.resx", 
            "Brarovo.Front.PaymentSystem.Jetton.Resources.JettonLocalResources", 
            Assembly.GetExecutingAssembly());

        /// <summary>Недостаточно средств на карте</summary>
        public static string BalanceErrorTextOk
        {
	        get { return Localizer.GetStringFromResources("BalanceErrorTextOk"); }
        }

        /// <summary>Карта не активна</summary>
        public static string CardActivationError
        {
	        get { return Localizer.GetStringFromResources("CardActivationError"); }
        }

        /// <summary>Совмещение оплаты по категориям с другими оплатами</summary>
        public static string CategoriesAndCombinablePaymentErrorFormat
        {
	        get { return Localizer.GetStringFromResources("CategoriesAndCombinablePaymentErrorFormat"); }
        }

        /// <summary>Настройки категорий обновлены</summary>
        public static string CategoryConfigUpdated
        {
	        get { return Localizer.GetStringFromResources("CategoryConfigUpdated"); }
        }

        /// <summary>Ошибка связи с сервисом</summary>
        public static string ConnectionFailedErrorTemplate
        {
	        get { return Localizer.GetStringFromResources("ConnectionFailedErrorTemplate"); }
        }

        /// <summary>Заголовок диалога активации</summary>
        public static string DialogTitleActivation
        {
	        get { return Localizer.GetStringFromResources("DialogTitleActivation"); }
        }

        /// <summary>Заголовок диалога проверки</summary>
        public static string DialogTitleCheck
        {
	        get { return Localizer.GetStringFromResources("DialogTitleCheck"); }
        }

        /// <summary>Заголовок диалога прихода гостя</summary>
        public static string DialogTitleComing
        {
	        get { return Localizer.GetStringFromResources("DialogTitleComing"); }
        }

        /// <summary>Заголовок диалога деактивации</summary>
        public static string DialogTitleDeactivation
        {
	        get { return Localizer.GetStringFromResources("DialogTitleDeactivation"); }
        }

        /// <summary>Заголовок диалога ухода гостя</summary>
        public static string DialogTitleLeaving
        {
	        get { return Localizer.GetStringFromResources("DialogTitleLeaving"); }
        }

        /// <summary>Заголовок диалога пополнения</summary>
        public static string DialogTitleReplenishment
        {
	        get { return Localizer.GetStringFromResources("DialogTitleReplenishment"); }
        }

        /// <summary>Заголовок диалога отмены операции</summary>
        public static string DialogTitleVoidTransaction
        {
	        get { return Localizer.GetStringFromResources("DialogTitleVoidTransaction"); }
        }

        /// <summary>Заголовок диалога оплаты</summary>
        public static string DialogTitlePayment
        {
	        get { return Localizer.GetStringFromResources("DialogTitlePayment"); }
        }

        /// <summary>Активация оплатой той же системой</summary>
        public static string ErrorCannotActivateSelf
        {
	        get { return Localizer.GetStringFromResources("ErrorCannotActivateSelf"); }
        }

        /// <summary>Пополнение оплатой той же системой</summary>
        public static string ErrorCannotReplenishSelf
        {
	        get { return Localizer.GetStringFromResources("ErrorCannotReplenishSelf"); }
        }

        /// <summary>Ошибка настройки</summary>
        public static string ErrorConfig
        {
	        get { return Localizer.GetStringFromResources("ErrorConfig"); }
        }

        /// <summary>Нет места приготовления продукта активации</summary>
        public static string ErrorConfigNoActivationCookingPlace
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoActivationCookingPlace"); }
        }

        /// <summary>Нет продуктов активации</summary>
        public static string ErrorConfigNoActivationProducts
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoActivationProducts"); }
        }

        /// <summary>Нет открытой смены</summary>
        public static string ErrorConfigNoCafeSession
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoCafeSession"); }
        }

        /// <summary>Нет кода организации</summary>
        public static string ErrorConfigNoOrganizationId
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoOrganizationId"); }
        }

        /// <summary>Нет платежной системы</summary>
        public static string ErrorConfigNoPaymentSystem
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoPaymentSystem"); }
        }

        /// <summary>Нет типа оплаты</summary>
        public static string ErrorConfigNoPaymentType
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoPaymentType"); }
        }

        /// <summary>Нет места приготовления продукта пополнения</summary>
        public static string ErrorConfigNoReplenishCookingPlace
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoReplenishCookingPlace"); }
        }

        /// <summary>Нет продукта пополнения</summary>
        public static string ErrorConfigNoReplenishProduct
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigNoReplenishProduct"); }
        }

        /// <summary>Заголовок сообщения об ошибке настройки</summary>
        public static string ErrorConfigTitle
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigTitle"); }
        }

        /// <summary>Нулевая цена продукта пополнения</summary>
        public static string ErrorConfigZeroReplenishPrice
        {
	        get { return Localizer.GetStringFromResources("ErrorConfigZeroReplenishPrice"); }
        }

        /// <summary>Карта не прокатана</summary>
        public static string ErrorNoCard
        {
	        get { return Localizer.GetStringFromResources("ErrorNoCard"); }
        }

        /// <summary>Неверная сумма пополнения</summary>
        public static string ErrorReplenishmentSum
        {
	        get { return Localizer.GetStringFromResources("ErrorReplenishmentSum"); }
        }

        /// <summary>Неверный код операции</summary>
        public static string ErrorOperationCode
        {
	        get { return Localizer.GetStringFromResources("ErrorOperationCode"); }
        }

        /// <summary>Приход гостя</summary>
        public static string GuestCameSuccessfull
        {
	        get { return Localizer.GetStringFromResources("GuestCameSuccessfull"); }
        }

        /// <summary>Приход гостя, дата окончания</summary>
        public static string GuestCameSuccessfullWithEndDate
        {
	        get { return Localizer.GetStringFromResources("GuestCameSuccessfullWithEndDate"); }
        }

        /// <summary>Приход гостя, остаток посещений</summary>
        public static string GuestCameSuccessfullWithVisitsCount
        {
	        get { return Localizer.GetStringFromResources("GuestCameSuccessfullWithVisitsCount"); }
        }

        /// <summary>Уход гостя</summary>
        public static string GuestLeftSuccessfull
        {
	        get { return Localizer.GetStringFromResources("GuestLeftSuccessfull"); }
        }

        /// <summary>Уход гостя, дата окончания</summary>
        public static string GuestLeftSuccessfullWithEndDate
        {
	        get { return Localizer.GetStringFromResources("GuestLeftSuccessfullWithEndDate"); }
        }

        /// <summary>Уход гостя, остаток посещений</summary>
        public static string GuestLeftSuccessfullWithVisitsCount
        {
	        get { return Localizer.GetStringFromResources("GuestLeftSuccessfullWithVisitsCount"); }
        }

        /// <summary>Прокатана не та карта</summary>
        public static string IncorrectCardSlided
        {
	        get { return Localizer.GetStringFromResources("IncorrectCardSlided"); }
        }

        /// <summary>Карта деактивирована</summary>
        public static string InfoCardDeactivated
        {
	        get { return Localizer.GetStringFromResources("InfoCardDeactivated"); }
        }

        /// <summary>Проверка выполнена</summary>
        public static string InfoCheckProcessed
        {
	        get { return Localizer.GetStringFromResources("InfoCheckProcessed"); }
        }

        /// <summary>Операция отменена</summary>
        public static string InfoOperationCancelled
        {
	        get { return Localizer.GetStringFromResources("InfoOperationCancelled"); }
        }

        /// <summary>Нет оставшихся использований</summary>
        public static string NoUsesLeftError
        {
	        get { return Localizer.GetStringFromResources("NoUsesLeftError"); }
        }

        /// <summary>Операция прервана</summary>
        public static string OperationCancelled
        {
	        get { return Localizer.GetStringFromResources("OperationCancelled"); }
        }

        /// <summary>Нет услуги для типа оплаты</summary>
        public static string PaymentItemError
        {
	        get { return Localizer.GetStringFromResources("PaymentItemError"); }
        }

        /// <summary>Процесс проверки</summary>
        public static string ProcessCheck
        {
	        get { return Localizer.GetStringFromResources("ProcessCheck"); }
        }

        /// <summary>Процесс деактивации</summary>
        public static string ProcessDeactivation
        {
	        get { return Localizer.GetStringFromResources("ProcessDeactivation"); }
        }

        /// <summary>Процесс прихода гостя</summary>
        public static string ProcessGuestComing
        {
	        get { return Localizer.GetStringFromResources("ProcessGuestComing"); }
        }

        /// <summary>Процесс ухода гостя</summary>
        public static string ProcessGuestLeaving
        {
	        get { return Localizer.GetStringFromResources("ProcessGuestLeaving"); }
        }

        /// <summary>Процесс отмены</summary>
        public static string ProcessVoidTransaction
        {
	        get { return Localizer.GetStringFromResources("ProcessVoidTransaction"); }
        }

        /// <summary>Ошибка сервиса</summary>
        public static string ServiceFailedErrorTemplate
        {
	        get { return Localizer.GetStringFromResources("ServiceFailedErrorTemplate"); }
        }

        /// <summary>Таймаут сервиса</summary>
        public static string ServiceTimeoutError
        {
	        get { return Localizer.GetStringFromResources("ServiceTimeoutError"); }
        }

        /// <summary>Операция не найдена</summary>
        public static string UnableToFindOperationMessage
        {
	        get { return Localizer.GetStringFromResources("UnableToFindOperationMessage"); }
        }

        /// <summary>Неизвестная ошибка</summary>
        public static string UnknownExceptionError
        {
	        get { return Localizer.GetStringFromResources("UnknownExceptionError"); }
        }

        /// <summary>Неизвестная ошибка сервиса</summary>
        public static string UnknownServiceFailedError
        {
	        get { return Localizer.GetStringFromResources("UnknownServiceFailedError"); }
        }
    }
}
