/*
 * Lets the user adjust integer quantities on a list of titled rows with minus and plus buttons,
 * keeping each row within its own bounds and the total within an overall range. SetQuantityItems
 * builds the rows, SetMinMaxCurrent stores the overall range, and UpdateCurrentInput recomputes
 * the total and which buttons and OK are enabled; every click and Clear runs it again. The three
 * lists hold each row's controls in reversed input order, and OK reverses them back into
 * SelectionResult.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Brarovo.CashServer.ServiceControl.Extensions;

namespace Brarovo.CashServer.ServiceControl {
    internal partial class QuantityChangerDialogForm : Form {
        /// <summary>
        /// Divides a row's width into seven equal slots: minus takes slot 0, the title slots 1–4,
        /// the value slot 5 and plus slot 6.
        /// </summary>
        private const int ItemsCount = 7;
        private List<Button> MinusButtons { get; } = new List<Button>();
        private List<Button> PlusButtons { get; } = new List<Button>();
        private List<Label> ValueLabels { get; } = new List<Label>();
        private int _min;
        private int _max;

        /// <summary>
        /// Stays null until OK is clicked; then holds one value per item, in the order given to
        /// SetQuantityItems.
        /// </summary>
        public IReadOnlyCollection<int> SelectionResult { get; private set; }

        public QuantityChangerDialogForm() {
            InitializeComponent();
            this.SetAppIcon();
        }

        /// <summary>
        /// Null or blank text is ignored, so the designer's text stays; the other two setters
        /// follow the same rule.
        /// </summary>
        public void SetOkButtonText(string text) {
            if (String.IsNullOrWhiteSpace(text))
                return;
            okButton.Text = text;
        }

        public void SetCancelButtonText(string text) {
            if (String.IsNullOrWhiteSpace(text))
                return;
            cancelButton.Text = text;
        }

        public void SetHintText(string text) {
            if (String.IsNullOrWhiteSpace(text))
                return;
            hintLabel.Text = text;
        }

        public void SetQuantityItems(IReadOnlyCollection<(string, int, int, int)> items) {
            // Each row docks to Top, so a row added later sits above earlier ones; iterating in
            // reverse puts the first item at the top.
            foreach ((string title, int value, int minValue, int maxValue) in items.Reverse()) {
                var minusButton = new Button {
                    Text = "-",
                    Width = GetItemWidth(),
                };
                minusButton.Click += MinusButton_Click;

                var titleLabel = new Label {
                    Text = title,
                    Location = GetItemLocation(1),
                    Width = GetItemWidth(4),
                };

                // Text holds the live value, while Tag keeps the item's bounds for
                // UpdateCurrentInput and Clear.
                var valueLabel = new Label {
                    Text = value.ToString(),
                    Location = GetItemLocation(5),
                    Width = GetItemWidth(),
                    Tag = (title, value, minValue, maxValue),
                };

                var plusButton = new Button {
                    Text = "+",
                    Location = GetItemLocation(6),
                    Width = GetItemWidth(),
                };
                plusButton.Click += PlusButton_Click;

                var itemRow = new UserControl {
                    Dock = DockStyle.Top,
                    AutoSize = true
                };
                // The add order fixes child indices: 0 minus, 1 title, 2 value, 3 plus, and the
                // handlers and UpdateCurrentInput look controls up by these indices.
                itemRow.Controls.AddRange(new Control[] {
                    minusButton,
                    titleLabel,
                    valueLabel,
                    plusButton
                });

                itemsPanel.Controls.Add(itemRow);

                MinusButtons.Add(minusButton);
                ValueLabels.Add(valueLabel);
                PlusButtons.Add(plusButton);
            }
        }

        private void MinusButton_Click(object sender, EventArgs e) {
            Button btn = sender as Button;
            if (btn == null)
                return;

            // Index 2 is the row's value label; no bounds are checked here, because
            // UpdateCurrentInput disables a button once its limit is reached.
            var label = ((UserControl)btn.Parent).Controls[2] as Label;
            label.Text = (Int32.Parse(label.Text) - 1).ToString();
            UpdateCurrentInput();
        }

        private void PlusButton_Click(object sender, EventArgs e) {
            Button btn = sender as Button;
            if (btn == null)
                return;

            var label = ((UserControl)btn.Parent).Controls[2] as Label;
            label.Text = (Int32.Parse(label.Text) + 1).ToString();
            UpdateCurrentInput();
        }

        private int GetItemWidth(int proportion = 1) {
            // Division happens before multiplying: with the 516-pixel panel, 516 / 7 = 73, so the
            // title is 292 wide and plus starts at x = 438.
            return itemsPanel.Width / ItemsCount * proportion;
        }

        private Point GetItemLocation(int position = 1) {
            return new Point(itemsPanel.Width / ItemsCount * position, 0);
        }

        /// <summary>
        /// Only stores and shows the range; buttons and OK reflect it at the next
        /// UpdateCurrentInput call.
        /// </summary>
        public void SetMinMaxCurrent(int min, int max) {
            _min = min;
            _max = max;
            minLabel.Text = String.Format("Минимум: {0}", min);
            maxLabel.Text = String.Format("Максимум: {0}", max);
        }

        public void UpdateCurrentInput() {
            int current = 0;
            foreach (var valueLabel in ValueLabels) {
                int value = Int32.Parse(valueLabel.Text);
                // The tuple names in the cast need not match; only the element types of the stored
                // tuple matter.
                var tag = ((string title, int value, int minValue, int maxValue))valueLabel.Tag;
                ((UserControl)valueLabel.Parent).Controls[0].Enabled = value > tag.minValue;
                ((UserControl)valueLabel.Parent).Controls[3].Enabled = value < tag.maxValue;
                current += value;
            }
            currentLabel.Text = String.Format("Введено: {0}", current);

            // блочим кнопки если требуемое количество введено
            if (current >= _max)
                PlusButtons.ForEach(b => b.Enabled = false);
            
            // These checks run after the per-row ones and override them. Example: min 2, max 5,
            // rows at 3 and 2 give current 5, so every plus is disabled while OK stays enabled; a
            // total of 2 would disable every minus.
            if (current <= _min)
                MinusButtons.ForEach(b => b.Enabled = false);

            // Both ends of the range are inclusive.
            okButton.Enabled = current >= _min && current <= _max;
        }

        private void QuantityChangerDialogForm_FormClosed(object sender, FormClosedEventArgs e) {
            // Detaches the handlers attached to the buttons built in SetQuantityItems.
            MinusButtons.ForEach(m => m.Click -= MinusButton_Click);
            PlusButtons.ForEach(m => m.Click -= PlusButton_Click);
        }

        #region Methods connected with elements
        private void okButton_Click(object sender, EventArgs e) {
            // The labels were collected in reversed order, so Reverse restores the order in which
            // items were passed in.
            SelectionResult = ValueLabels.Select(valueLabel => Int32.Parse(valueLabel.Text)).Reverse().ToList();
            this.DialogResult = DialogResult.OK;
        }

        private void clearButton_Click(object sender, EventArgs e) {
            // Item3 is the row's minValue, so Clear sets each row to its minimum, not to its
            // starting value.
            ValueLabels.ForEach(l => l.Text = ((ValueTuple<string, int, int, int>)l.Tag).Item3.ToString());
            UpdateCurrentInput();
        }
        #endregion
    }
}
