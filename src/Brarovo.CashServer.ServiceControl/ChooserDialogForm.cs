using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Brarovo.CashServer.ServiceControl.Extensions;

namespace Brarovo.CashServer.ServiceControl {
    internal partial class ChooserDialogForm : Form {
        private IList<string> _items = new List<string>();
        private int _columnsCount = 1;

        /// <summary>
        /// A value of -1 means nothing is selected. Cancel leaves whatever SetItems set.
        /// </summary>
        public int SelectedItemIndex { get; private set; } = -1;

        public ChooserDialogForm() {
            InitializeComponent();
            this.SetAppIcon();
        }

        public void SetCancelButtonText(string text) {
            if (String.IsNullOrWhiteSpace(text))
                return;
            cancelButton.Text = text;
        }

        public void SetItems(IList<string> items, int selectedIndex) {
            _items = items;
            // The index is stored without a range check.
            SelectedItemIndex = selectedIndex;
            RebuildItemButtons();
        }

        public void SetColumnsCount(int count) {
            // A count below 1 becomes 1, which keeps the width division and the column modulo from
            // dividing by zero.
            _columnsCount = Math.Max(1, count);
            RebuildItemButtons();
        }

        // кнопки элементов по столбцам, слева направо и сверху вниз
        private void RebuildItemButtons() {
            // The old buttons are copied out before Clear, because removing controls does not
            // dispose them.
            var oldButtons = new Control[itemsPanel.Controls.Count];
            itemsPanel.Controls.CopyTo(oldButtons, 0);
            itemsPanel.Controls.Clear();
            Array.ForEach(oldButtons, oldButton => oldButton.Dispose());
            // Each column's width excludes the scroll bar. For example, 376 minus a 17 scroll bar
            // gives 359, and 359 / 2 = 179 per column, so each button is 175 wide.
            int width = (itemsPanel.ClientSize.Width - SystemInformation.VerticalScrollBarWidth) / _columnsCount;
            for (int i = 0; i < _items.Count; i++) {
                // Each row is 32 high plus a 4 gap. With 2 columns, item 5 lands in column 1, row
                // 2, at Top 72.
                var itemButton = new Button {
                    Text = _items[i],
                    Tag = i,
                    Width = width - 4,
                    Height = 32,
                    Left = i % _columnsCount * width,
                    Top = i / _columnsCount * 36,
                };
                itemButton.Click += ItemButton_Click;
                itemsPanel.Controls.Add(itemButton);
            }
        }

        private void ItemButton_Click(object sender, EventArgs e) {
            // The Tag holds the item's index. Setting DialogResult closes a modally shown form.
            SelectedItemIndex = (int)((Button)sender).Tag;
            this.DialogResult = DialogResult.OK;
        }
    }
}
