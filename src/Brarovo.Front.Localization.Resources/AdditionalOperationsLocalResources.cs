/*
 * Serves the localized name of the emergency operations group through a Localizer created once for
 * the class; the getter looks up its key on every read.
 */
using System.Reflection;
using Brarovo.Framework.Localization;

namespace Brarovo.Front.Localization.Resources
{
    public static class AdditionalOperationsLocalResources
    {

        private static readonly Localizer Localizer = Localizer.Create(
            "AdditionalOperationsLocalResources.resx", 
            "Brarovo.Front.AdditionalOperations.Resources.AdditionalOperationsLocalResources", 
            Assembly.GetExecutingAssembly());

        /// <summary>Аварийные операции</summary>
        public static string EmergencyOps
        {
	        get { return Localizer.GetStringFromResources("EmergencyOps"); }
        }
    }
}
