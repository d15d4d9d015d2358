/*
 * Provides the two localized outcomes of a forced braratroCARD synchronization, success and
 * failure, each read by key through a Localizer that is created once for the class.
 */
using System.Reflection;
using Brarovo.Framework.Localization;

namespace Brarovo.Front.Localization.Resources
{
    public static class BraratroCard51LocalResources
    {

        /// <summary>
        /// This field is static readonly, so it is built once before any property is first read.
        /// </summary>
        private static readonly Localizer Localizer = Localizer.Create(
            "BraratroCard51LocalResources.resx", 
            "Brarovo.Front.BraratroCard51.Resources.BraratroCard51LocalResources", 
            Assembly.GetExecutingAssembly());

        /// <summary>Принудительная синхронизация braratroCARD запущена</summary>
        public static string ForceSyncStartedSuccessfully
        {
	        get { return Localizer.GetStringFromResources("ForceSyncStartedSuccessfully"); }
        }

        /// <summary>Не удалось запустить синхронизацию braratroCARD</summary>
        public static string ForceSyncError
        {
	        get { return Localizer.GetStringFromResources("ForceSyncError"); }
        }
    }
}
