// Stand-in for Brarovo.Front.Api.TerminalSettings of the Front plugin SDK: the terminal's settings, passed by value
// from the Front to the plugin host. The cultures cross the process boundary by name (Mono deserializes a
// CultureInfo with broken number and date formats); the host side gets the culture that the name gives.
using System;
using System.Globalization;

namespace Brarovo.Front.Api
{
    [Serializable]
    public sealed class TerminalSettings
    {
        private readonly string culture, uiCulture;

        public TerminalSettings(CultureInfo culture, CultureInfo uiCulture)
        {
            this.culture = culture.Name;
            this.uiCulture = uiCulture.Name;
        }

        public CultureInfo Culture => CultureInfo.GetCultureInfo(culture);

        public CultureInfo UICulture => CultureInfo.GetCultureInfo(uiCulture);
    }
}
