using System.Windows.Forms;
using Brarovo.CashServer.ServiceControl.Properties;

namespace Brarovo.CashServer.ServiceControl.Extensions {
    internal static class FormExtensions {
        public static void SetAppIcon(this Form form) {
            // Resources.Brarovo builds a new Icon on each read, so every form gets its own
            // instance.
            form.Icon = Resources.Brarovo;
        }
    }
}
