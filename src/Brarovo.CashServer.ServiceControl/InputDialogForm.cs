using System;
using System.Windows.Forms;
using Brarovo.CashServer.ServiceControl.Extensions;

namespace Brarovo.CashServer.ServiceControl {
    internal partial class InputDialogForm : Form {
        /// <summary>
        /// The dialog has only one view type. GetUserPin uses it to find an already open PIN
        /// dialog.
        /// </summary>
        public enum InputDialogViewType {
            Text
        }

        internal readonly InputDialogViewType selectedType;

        /// <summary>
        /// This is set only by the OK click. It holds a string, possibly empty, never null once
        /// set.
        /// </summary>
        public object Input { get; private set; }

        public InputDialogForm(InputDialogViewType viewType) {
            InitializeComponent();
            this.SetAppIcon();
            selectedType = viewType;
        }

        public void SetCancelButtonText(string text) {
            // Blank text is ignored so the designer caption stays.
            if (String.IsNullOrWhiteSpace(text))
                return;
            cancelButton.Text = text;
        }

        private void okButton_Click(object sender, EventArgs e) {
            Input = inputTextBox.Text;
            // Setting DialogResult closes the modal dialog. Cancel closes through the
            // designer-assigned DialogResult.Cancel.
            this.DialogResult = DialogResult.OK;
        }
    }
}
