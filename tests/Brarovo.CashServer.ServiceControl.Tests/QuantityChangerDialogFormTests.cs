/*
 * Drives the quantity dialog on the shared UI thread. The dialog is given a hint, group limits and
 * two items, and a Shown handler works it like a user: it checks that OK starts disabled, presses
 * the plus button of one item and then OK. The test then checks the dialog result and the per-item
 * counts, which come back in item order.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Brarovo.CashServer.ServiceControl.Tests
{
    public class QuantityChangerDialogFormTests
    {
        // The dialog has no caller in the program: this is its example, set up as a plugin's quantity request would be.
        [Fact]
        public void QuantitiesWithinTheGroupLimitsAreReturnedInItemOrder() => Tray.OnUiThread(() =>
        {
            using (var dialog = new QuantityChangerDialogForm())
            {
                dialog.Text = "Количество позиций";
                dialog.SetHintText("Выберите соусы");
                // With these limits and the starting counts of 1 and 0, the total of 1 is under 2,
                // which is why OK is disabled when the dialog is shown.
                dialog.SetMinMaxCurrent(2, 3);
                dialog.SetQuantityItems(new[] { ("Кетчуп", 1, 0, 2), ("Горчица", 0, 0, 2) });
                dialog.UpdateCurrentInput();
                dialog.Shown += (s, e) =>
                {
                    var buttons = Tray.Controls<Button>(dialog).ToList();
                    var ok = buttons.First(b => b.Text == "OK");
                    Assert.False(ok.Enabled);
                    // The caption label's parent is the item's row, so the plus button found under
                    // it belongs to that item alone.
                    var mustard = Tray.Controls<Label>(dialog).Single(l => l.Text == "Горчица").Parent;
                    Tray.Controls<Button>(mustard).Single(b => b.Text == "+").PerformClick();
                    ok.PerformClick();
                };
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                Assert.Equal(new[] { 1, 1 }, dialog.SelectionResult);
            }
        });
    }
}
