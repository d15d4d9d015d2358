using System.Windows.Forms;
using Brarovo.CashServer.ServiceControl.Extensions;
using Brarovo.CashServer.Services.Core;

namespace Brarovo.CashServer.ServiceControl
{
    /// <summary>
    /// Плагины кассового сервера в том виде, в каком их сообщает служба.
    /// </summary>
    public sealed class PluginsForm : Form
    {
        private readonly ListView pluginsListView;

        /// <summary>
        /// The plugin list is read from the service once, here. The form does not refresh it while
        /// open.
        /// </summary>
        public PluginsForm(CashServerServiceProxy remoteProxy)
        {
            pluginsListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            pluginsListView.Columns.Add("Плагин", 280);
            pluginsListView.Columns.Add("Состояние", 140);
            foreach (var plugin in remoteProxy.GetPlugins())
            {
                // Each entry fills two columns: plugin name, then its state as the service reports
                // it.
                pluginsListView.Items.Add(new ListViewItem(new[] { plugin.Key, plugin.Value }));
            }

            var closeButton = new Button { Text = "Закрыть", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            // Docking runs from the last-added control back, so the Bottom button is placed first
            // and the Fill list takes the rest. Swapping these adds lets the list cover the
            // button.
            Controls.Add(pluginsListView);
            Controls.Add(closeButton);
            CancelButton = closeButton;
            ClientSize = new System.Drawing.Size(440, 240);
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Плагины";
            this.SetAppIcon();
        }
    }
}
