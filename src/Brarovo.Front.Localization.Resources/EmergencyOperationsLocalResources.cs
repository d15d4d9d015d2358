/*
 * Supplies localized names, and one confirmation prompt, for emergency operations: restoring
 * terminal data, resetting order locks and closing the cash session. All are read by key through a
 * static Localizer.
 */
using System.Reflection;
using Brarovo.Framework.Localization;

namespace Brarovo.Front.Localization.Resources
{
    public static class EmergencyOperationsLocalResources
    {

        /// <summary>
        /// The Localizer is built once, in the static initializer.
        /// </summary>
        private static readonly Localizer Localizer = Localizer.Create(
            "EmergencyOperationsLocalResources.resx", 
            "Brarovo.Front.EmergencyOperations.Resources.EmergencyOperationsLocalResources", 
            Assembly.GetExecutingAssembly());

        /// <summary>Данные терминала будут заново получены с главной кассы, кассовый сервер будет перезапущен. Продолжить?</summary>
        public static string ResetTerminalSynchronizationConfirmation
        {
	        // Paired by name with ResetTerminalSynchronization below: that key holds the operation
	        // title and this one holds its prompt.
	        get { return Localizer.GetStringFromResources("ResetTerminalSynchronizationConfirmation"); }
        }

        /// <summary>Восстановление данных терминала</summary>
        public static string ResetTerminalSynchronization
        {
	        get { return Localizer.GetStringFromResources("ResetTerminalSynchronization"); }
        }

        /// <summary>Сброс блокировок заказов</summary>
        public static string ManualResetLocks
        {
	        get { return Localizer.GetStringFromResources("ManualResetLocks"); }
        }

        /// <summary>Аварийное закрытие кассовой смены</summary>
        public static string CafeSessionCloseOperationName
        {
	        get { return Localizer.GetStringFromResources("CafeSessionCloseOperationName"); }
        }
    }
}
