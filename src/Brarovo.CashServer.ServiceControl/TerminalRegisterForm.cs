using System;
using System.Drawing;
using System.Windows.Forms;
using Brarovo.CashServer.ServiceControl.Extensions;
using Brarovo.CashServer.Services;

namespace Brarovo.CashServer.ServiceControl
{
    /// <summary>
    /// Ввод кода регистрации терминала; показывает ошибку предыдущей попытки.
    /// </summary>
    public sealed class TerminalRegisterForm : Form
    {
        /// <summary>
        /// Kept as a field so the entered code can be read after the dialog closes.
        /// </summary>
        private readonly TextBox codeTextBox;

        private TerminalRegisterForm(ConnectionManager.ServerConfigParams configParams)
        {
            // Shows the error from the previous attempt.
            var errorLabel = new Label { Text = configParams.ErrorMessage, ForeColor = Color.Firebrick, Location = new Point(12, 12), Size = new Size(296, 32) };
            var codeLabel = new Label { Text = "Код регистрации:", Location = new Point(12, 50), Size = new Size(110, 20) };
            // Prefilled with the previous code so the user can correct it rather than retype it.
            codeTextBox = new TextBox { Text = configParams.Code, Location = new Point(128, 48), Size = new Size(180, 20) };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 84) };
            var cancelButton = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(233, 84) };
            Controls.AddRange(new Control[] { errorLabel, codeLabel, codeTextBox, okButton, cancelButton });
            // Enter and Esc act as OK and Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(320, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Регистрация терминала";
            this.SetAppIcon();
        }

        public static bool ShowTerminalRegisterForm(ConnectionManager.ServerConfigParams configParams)
        {
            // With no open form, the dialog is shown on the calling thread. Otherwise, a call from
            // a non-UI thread is marshalled onto the first open form's thread, and its result is
            // returned.
            var mainForm = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (mainForm != null && mainForm.InvokeRequired)
            {
                return (bool)mainForm.Invoke(new Func<ConnectionManager.ServerConfigParams, bool>(ShowTerminalRegisterForm), configParams);
            }
            using (var form = new TerminalRegisterForm(configParams))
            {
                // Cancel or closing leaves configParams.Code unchanged.
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                configParams.Code = form.codeTextBox.Text;
                return true;
            }
        }
    }
}
