// Stand-in for Brarovo.Framework.Localization.Localizer: reads the strings of a ...LocalResources class
// from the .resx embedded in its assembly.
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Brarovo.Framework.Localization
{
    public sealed class Localizer
    {
        private readonly ResourceManager resourceManager;

        private Localizer(ResourceManager resourceManager)
        {
            this.resourceManager = resourceManager;
        }

        public static Localizer Create(string resxFileName, string resourceBaseName, Assembly assembly)
        {
            return new Localizer(new ResourceManager(resourceBaseName, assembly));
        }

        public string GetStringFromResources(string name)
        {
            return resourceManager.GetString(name, CultureInfo.CurrentUICulture) ?? name;
        }
    }
}
