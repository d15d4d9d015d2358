using System.Reflection;
using Brarovo.Framework.Localization;

namespace Brarovo.Front.Localization.Resources
{
    /// <summary>
    /// Static accessors for the delivery-restriction texts. Each property reads its string by a key
    /// equal to its own name.
    /// </summary>
    public static class DeliveryRestrictionsLocalResources
    {

        /// <summary>
        /// Built once when the type is first used and shared by every property. The resources are
        /// looked up in the assembly that contains this class, and the second argument has to match
        /// the manifest name of the embedded resource. It need not follow this class's namespace,
        /// so moving the class does not by itself require changing it.
        /// </summary>
        private static readonly Localizer Localizer = Localizer.Create(
            "DeliveryRestrictionsLocalResources.resx", 
            "Brarovo.Front.DeliveryRestrictions.Resources.DeliveryRestrictionsLocalResources", 
            Assembly.GetExecutingAssembly());

        /// <summary>Формат адреса при геокодинге без указания номера дома</summary>
        public static string DeliveryRegionsMapAddressWithoutBuildingGeocodingFormat
        {
	        // This key literal must stay equal to the resx entry name. Renaming the property alone
	        // does not change which entry is read. Nothing is cached here, so every get goes
	        // through the Localizer again.
	        get { return Localizer.GetStringFromResources("DeliveryRegionsMapAddressWithoutBuildingGeocodingFormat"); }
        }

        /// <summary>Формат адреса при геокодинге с указанием номера дома</summary>
        public static string DeliveryRegionsMapAddressWithBuildingGeocodingFormat
        {
	        get { return Localizer.GetStringFromResources("DeliveryRegionsMapAddressWithBuildingGeocodingFormat"); }
        }

        /// <summary>Информационное сообщение в случае отсутствия зон доставки, но при условии, что есть связь с бэком</summary>
        public static string MakeReplicationForGettingDeliveryRestrictions
        {
	        get { return Localizer.GetStringFromResources("MakeReplicationForGettingDeliveryRestrictions"); }
        }

        /// <summary>При загрузке карты с Bing API произошла ошибка</summary>
        public static string GeocodingError
        {
	        get { return Localizer.GetStringFromResources("GeocodingError"); }
        }

        /// <summary>Адрес указан некорректно</summary>
        public static string AddressIsIncorrect
        {
	        get { return Localizer.GetStringFromResources("AddressIsIncorrect"); }
        }

        /// <summary>Нет связи с сервером, попробуйте сделать замену ресторана, или обратитесь к администратору.</summary>
        public static string CommunicationWithServerLostAttention
        {
	        get { return Localizer.GetStringFromResources("CommunicationWithServerLostAttention"); }
        }

        /// <summary>Невозможно определить доставочный терминал к которому прикреплена данная зона доставки. Обратитесь к администратору.</summary>
        public static string CannotFindDeliveryTerminalByDeliveryZone
        {
	        get { return Localizer.GetStringFromResources("CannotFindDeliveryTerminalByDeliveryZone"); }
        }

        /// <summary>Ошибка сервера внешнего назначения доставок</summary>
        public static string DeliveryExternalAssignationServiceError
        {
	        get { return Localizer.GetStringFromResources("DeliveryExternalAssignationServiceError"); }
        }

        /// <summary>Адрес не входит ни в одну из зон доставки.</summary>
        public static string AddressIsNotCoveredByZone
        {
	        get { return Localizer.GetStringFromResources("AddressIsNotCoveredByZone"); }
        }

        /// <summary>Для доставки по данному адресу невозможно найти подходящий доставочный терминал.</summary>
        public static string CannotFindSuitableDeliveryTerminal
        {
	        get { return Localizer.GetStringFromResources("CannotFindSuitableDeliveryTerminal"); }
        }

        /// <summary>Указанное время не допустимо для ограничения  "{0})"*</summary>
        public static string DeliveryTimeIsUnacceptableToRestrictionItem
        {
	        get { return Localizer.GetStringFromResources("DeliveryTimeIsUnacceptableToRestrictionItem"); }
        }

        /// <summary>Невозможно применить к данному заказу изменение расчета стоимости доставки "{0}"</summary>
        public static string DeliveryCostCannotBeApplied
        {
	        get { return Localizer.GetStringFromResources("DeliveryCostCannotBeApplied"); }
        }

        /// <summary>День недели указан недопустим</summary>
        public static string DayOfTheWeekIsUnacceptable
        {
	        get { return Localizer.GetStringFromResources("DayOfTheWeekIsUnacceptable"); }
        }

        /// <summary>Доставка на указанное время недоступна, время доставки будет изменено</summary>
        public static string DeliveryTimeIsUnacceptable
        {
	        get { return Localizer.GetStringFromResources("DeliveryTimeIsUnacceptable"); }
        }

        /// <summary>Сумма меньше минимальной</summary>
        public static string SumIsLessThenMinimum
        {
	        get { return Localizer.GetStringFromResources("SumIsLessThenMinimum"); }
        }
    }
}
