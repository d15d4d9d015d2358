// Stand-in for Brarovo.Front.Api.TerminalSettings of the Front plugin SDK: the terminal's settings, passed by value
// from the Front to the plugin host.
using System;
using System.Globalization;

namespace Brarovo.Front.Api
{
    [Serializable]
    public sealed class TerminalSettings
    {
        public TerminalSettings(CultureInfo culture, CultureInfo uiCulture)
        {
            Culture = culture;
            UICulture = uiCulture;
        }

        public CultureInfo Culture { get; }

        public CultureInfo UICulture { get; }
    }
}
