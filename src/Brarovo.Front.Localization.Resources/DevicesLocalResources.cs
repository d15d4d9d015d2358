/*
 * Provides localized error texts for port failures (open, init, write and read), for write and
 * read timeouts, and for devices that are offline or not ready. All of them are read by key
 * through one static Localizer.
 */
using System.Reflection;
using Brarovo.Framework.Localization;

namespace Brarovo.Front.Localization.Resources
{
    public static class DevicesLocalResources
    {

        /// <summary>
        /// Its base name lies under Brarovo.CashServer.Devices rather than this class's namespace,
        /// so the two are independent.
        /// </summary>
        private static readonly Localizer Localizer = Localizer.Create(
            "DevicesLocalResources.resx", 
            "Brarovo.CashServer.Devices.Resources.DevicesLocalResources", 
            Assembly.GetExecutingAssembly());

        /// <summary>Ошибка открытия порта</summary>
        public static string PortOpenError
        {
	        get { return Localizer.GetStringFromResources("PortOpenError"); }
        }

        /// <summary>Ошибка инициализации порта</summary>
        public static string PortInitError
        {
	        get { return Localizer.GetStringFromResources("PortInitError"); }
        }

        /// <summary>Ошибка записи в порт</summary>
        public static string PortWriteError
        {
	        get { return Localizer.GetStringFromResources("PortWriteError"); }
        }

        /// <summary>Ошибка чтения из порта</summary>
        public static string PortReadError
        {
	        get { return Localizer.GetStringFromResources("PortReadError"); }
        }

        /// <summary>Истекло время записи в порт</summary>
        public static string PortWriteTimedOutError
        {
	        // PortWriteTimedOutError and PortReadTimeoutOut follow different naming patterns, so
	        // neither key can be guessed from the other.
	        get { return Localizer.GetStringFromResources("PortWriteTimedOutError"); }
        }

        /// <summary>Истекло время ожидания ответа</summary>
        public static string PortReadTimeoutOut
        {
	        // The key is spelled PortReadTimeoutOut, like the property, and the resx entry has to
	        // carry that exact spelling.
	        get { return Localizer.GetStringFromResources("PortReadTimeoutOut"); }
        }

        /// <summary>Устройство не на связи</summary>
        public static string DeviceOfflineError
        {
	        get { return Localizer.GetStringFromResources("DeviceOfflineError"); }
        }

        /// <summary>Устройство не готово</summary>
        public static string DeviceNotReadyError
        {
	        get { return Localizer.GetStringFromResources("DeviceNotReadyError"); }
        }
    }
}
