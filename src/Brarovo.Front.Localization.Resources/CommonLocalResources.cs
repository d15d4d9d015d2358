/*
 * Holds localized cash server status messages for start, stop and restart, plus the text for a
 * terminal that cannot register without a connection. Each property reads its key through one
 * static Localizer on every access.
 */
using System.Reflection;
using Brarovo.Framework.Localization;

namespace Brarovo.Front.Localization.Resources
{
    public static class CommonLocalResources
    {

        /// <summary>
        /// The resource base name is passed as written and is not derived from this class's
        /// namespace.
        /// </summary>
        private static readonly Localizer Localizer = Localizer.Create(
            "CommonLocalResources.resx", 
            "Brarovo.Front.Resources.CommonLocalResources", 
            Assembly.GetExecutingAssembly());

        /// <summary>Кассовый сервер запущен</summary>
        public static string CashServerStartup_Started
        {
	        get { return Localizer.GetStringFromResources("CashServerStartup_Started"); }
        }

        /// <summary>Кассовый сервер остановлен</summary>
        public static string CashServerStartup_Stopped
        {
	        get { return Localizer.GetStringFromResources("CashServerStartup_Stopped"); }
        }

        /// <summary>Кассовый сервер перезапускается</summary>
        public static string CashServerStartup_Restarting
        {
	        get { return Localizer.GetStringFromResources("CashServerStartup_Restarting"); }
        }

        /// <summary>Невозможно зарегистрировать терминал: нет связи с кассовым сервером</summary>
        public static string ImpossibleRegisterTerminal
        {
	        get { return Localizer.GetStringFromResources("ImpossibleRegisterTerminal"); }
        }
    }
}
