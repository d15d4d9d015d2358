/*
 * End-to-end tests of the tray control, each run inside a Tray harness. The harness seeds a state
 * file and starts the form with or without the server host. Tests click tray menu items, answer
 * the dialogs they open, and wait for balloons, icon colour or saved server state. The saved state
 * is read back through Tray.State, so assertions see what the host actually wrote. Tray.Click and
 * Press return at once, so every step that depends on a dialog or result waits for it by polling.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brarovo.CashServer.Services;
using Xunit;

namespace Brarovo.CashServer.ServiceControl.Tests
{
    public class ServiceControlTests
    {
        /// <summary>
        /// The tests treat this PIN as one the seeded state accepts and 9999 as one it rejects.
        /// </summary>
        private const string Pin = "1111";

        /// <summary>
        /// Samples one pixel of the tray icon, read through the form's private notifyIcon field on
        /// the UI thread. The tests treat Gray as stopped or disconnected and SeaGreen as
        /// connected.
        /// </summary>
        private static int IconColor(Tray tray) => tray.Ui(() => tray.Field<NotifyIcon>("notifyIcon").Icon.ToBitmap().GetPixel(8, 8).ToArgb());

        /// <summary>
        /// Waits for a visible InputDialogForm, types the PIN into its first text box and presses
        /// OK without waiting for the dialog to close.
        /// </summary>
        private static void EnterPin(Tray tray, string pin) =>
            tray.Enter(tray.WaitForm<InputDialogForm>(), pin, "OK");

        /// <summary>
        /// Waits for the chooser dialog and presses the button whose text is exactly the given
        /// item.
        /// </summary>
        private static void Choose(Tray tray, string item) =>
            tray.Press(tray.WaitForm<ChooserDialogForm>(), item);

        [Fact]
        public void ConnectionIconAndMenuFollowTheService()
        {
            // The host is not started, so the form comes up with no server to connect to.
            using (var tray = Tray.Start(startHost: false))
            {
                Assert.Equal(Color.Gray.ToArgb(), IconColor(tray));
                tray.StartHost();
                // Connecting happens in the background, so the colour is polled rather than read
                // once.
                tray.WaitUntil(() => IconColor(tray) == Color.SeaGreen.ToArgb());
                // The items' Enabled flags are only brought up to date by the menu's Opening
                // handler, so the menu is opened before they are read.
                tray.Ui(tray.OpenMenu);
                Assert.False(tray.Ui(() => tray.Field<ToolStripMenuItem>("startServiceToolStripMenuItem").Enabled));
                Assert.True(tray.Ui(() => tray.Field<ToolStripMenuItem>("stopServiceToolStripMenuItem").Enabled));
                tray.StopHost();
                tray.WaitUntil(() => IconColor(tray) == Color.Gray.ToArgb());
            }
        }

        [Fact]
        public void JoiningAsksForTheCodeUntilTheServerAcceptsIt()
        {
            // With Registered set to false, the tray asks for the registration code as soon as it
            // starts.
            using (var tray = Tray.Start(s => s.Registered = false))
            {
                tray.Enter(tray.WaitForm<TerminalRegisterForm>(), "0000", "OK");
                // The test waits for a form that shows the error label, so the first form, which
                // may still be visible, is not mistaken for the retry.
                var again = tray.WaitForm<TerminalRegisterForm>(f => Tray.Controls<Label>(f).Any(l => l.Text == "Неверный код регистрации"));
                tray.Press(again, "Отмена");
                // Cancelling leaves the terminal unregistered, so the register item must still be
                // offered in the menu.
                Assert.True(tray.WaitUntil(() => tray.Available("registerTerminalToolStripMenuItem")));

                tray.Click("registerTerminalToolStripMenuItem");
                // This code is accepted. The server start balloon, the saved Registered flag and
                // the hidden menu item all confirm it.
                tray.Enter(tray.WaitForm<TerminalRegisterForm>(), "1234", "OK");
                tray.WaitBalloon("Кассовый сервер запущен");
                Assert.True(tray.State.Registered);
                Assert.False(tray.Available("registerTerminalToolStripMenuItem"));
            }
        }

        [Fact]
        public void ServerNotificationsShowAsBalloons()
        {
            using (var tray = Tray.Start())
            {
                // A notify message with text is shown as that text. One with no text but the
                // Terminated state is shown as the server-stopped balloon.
                tray.Queue("notify", "Обновлены настройки", null, null);
                tray.WaitBalloon("Обновлены настройки");
                tray.Queue("notify", null, null, ServerState.Terminated);
                tray.WaitBalloon("Кассовый сервер остановлен");
            }
        }

        [Fact]
        public void StartAndStopRunTheService()
        {
            using (var tray = Tray.Start(startHost: false))
            {
                tray.Click("startServiceToolStripMenuItem");
                tray.WaitUntil(() => IconColor(tray) == Color.SeaGreen.ToArgb());
                tray.Click("stopServiceToolStripMenuItem");
                tray.WaitBalloon("Кассовый сервер остановлен");
                tray.WaitUntil(() => IconColor(tray) == Color.Gray.ToArgb());
            }
        }

        [Fact]
        public void ServerRequestsRestartAndShutdown()
        {
            // Locks are cleared first, so finding them non-empty after the restart shows a change
            // made during it.
            using (var tray = Tray.Start(s => s.Locks.Clear(), startHost: false))
            {
                tray.Click("startServiceToolStripMenuItem");
                tray.WaitUntil(() => tray.Proxy.Connected);
                // Balloons from the first start are removed here; otherwise the started balloon at
                // the end of the restart would already count as seen.
                tray.ClearBalloons();
                // A restart message shows its text, then the restarting balloon, then the started
                // balloon once the host is back. LastReset shows the reset argument reached it.
                tray.Queue("restart", "Обновление настроек", "-ResetTerminalSynchronization", null);
                tray.WaitBalloon("Обновление настроек");
                tray.WaitBalloon("Кассовый сервер перезапускается");
                tray.WaitBalloon("Кассовый сервер запущен");
                Assert.NotNull(tray.State.LastReset);
                Assert.NotEmpty(tray.State.Locks);

                // A shutdown message shows its text and then leaves the icon gray.
                tray.Queue("shutdown", "Обслуживание базы", null, null);
                tray.WaitBalloon("Обслуживание базы");
                tray.WaitUntil(() => IconColor(tray) == Color.Gray.ToArgb());
            }
        }

        [Fact]
        public void ResetTerminalSynchronizationRestartsWithTheResetArgument()
        {
            // The role is set to Terminal and the orders are cleared, so non-empty orders
            // afterwards show the reset restart rebuilt them.
            using (var tray = Tray.Start(s => { s.Role = "Terminal"; s.Orders.Clear(); }, startHost: false))
            {
                tray.Click("startServiceToolStripMenuItem");
                tray.WaitUntil(() => tray.Proxy.Connected);
                tray.ClearBalloons();
                tray.Click("resetTerminalSynchronizationToolStripMenuItem");
                // The confirmation box is matched by its type name and pressed with OK before the
                // restart starts.
                tray.Press(tray.WaitForm<Form>(f => f.GetType().Name == "MessageBoxForm"), "OK");
                tray.WaitBalloon("Кассовый сервер запущен");
                Assert.NotNull(tray.State.LastReset);
                Assert.NotEmpty(tray.State.Orders);
                tray.Click("stopServiceToolStripMenuItem");
                tray.WaitUntil(() => !tray.Proxy.Connected);
            }
        }

        [Fact]
        public void PluginsListsTheServersPlugins()
        {
            using (var tray = Tray.Start())
            {
                tray.Click("pluginsStripMenuItem");
                var form = tray.WaitForm<PluginsForm>();
                // Each row of the form's only ListView is reduced to its first column and its
                // second column, joined by a pipe.
                var rows = tray.Ui(() => Tray.Controls<ListView>(form).Single().Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text).ToArray());
                Assert.Equal(new[] { "Brarovo.Front.PaymentSystem.Jetton 5.1|Запущен" }, rows);
                tray.Press(form, "Закрыть");
            }
        }

        /// <summary>
        /// With an address, the request reaches the server and is recorded. With an empty address,
        /// the tray reports that none is set and LastCardSyncRequest stays null.
        /// </summary>
        [Theory]
        [InlineData("https://127.0.0.1/braratrocard", "Принудительная синхронизация braratroCARD запущена")]
        [InlineData("", "Не задан адрес сервера braratroCARD")]
        public void ForcedCardSynchronization(string cardAddress, string balloon)
        {
            using (var tray = Tray.Start(s => s.CardAddress = cardAddress))
            {
                tray.Click("braratroCardForceSynchronizeToolStripMenuItem");
                tray.WaitBalloon(balloon);
                Assert.Equal(cardAddress != "", tray.State.LastCardSyncRequest != null);
            }
        }

        [Fact]
        public void DiagnosticsShowTheCardState()
        {
            using (var tray = Tray.Start())
            {
                tray.Click("braratroCardShowDiagnosticsToolStripMenuItem");
                // The diagnostics balloon includes the card server address from the seeded state.
                tray.WaitBalloon("braratroCARD: https://127.0.0.1/braratrocard");
            }
        }

        [Fact]
        public void EmergencyCloseNeedsAKnownPin()
        {
            using (var tray = Tray.Start())
            {
                tray.Click("cafeSessionEmergencyCloseToolStripMenuItem");
                // The chooser text is built from today's date as dd.MM.yyyy, so the seeded session
                // 42 must be open from 09:00 today.
                Choose(tray, "Смена №42 от " + DateTime.Today.ToString("dd.MM.yyyy") + " 09:00, Кассир");
                // A wrong PIN ends the attempt with a balloon and leaves the session open, so the
                // menu item has to be clicked again below.
                EnterPin(tray, "9999");
                tray.WaitBalloon("Неверный PIN");
                Assert.Null(tray.State.Sessions.Single(s => s.Number == 42).ClosedAt);

                tray.Click("cafeSessionEmergencyCloseToolStripMenuItem");
                Choose(tray, "Смена №42 от " + DateTime.Today.ToString("dd.MM.yyyy") + " 09:00, Кассир");
                EnterPin(tray, Pin);
                tray.WaitBalloon("Кассовая смена закрыта");
                Assert.NotNull(tray.State.Sessions.Single(s => s.Number == 42).ClosedAt);
            }
        }

        [Fact]
        public void EmergencyCloseWithNoOpenSessions()
        {
            // Every session without a close time gets one, and closed sessions keep theirs, so
            // none remain open.
            using (var tray = Tray.Start(s => s.Sessions.ForEach(x => x.ClosedAt = x.ClosedAt ?? DateTime.Now)))
            {
                tray.Click("cafeSessionEmergencyCloseToolStripMenuItem");
                tray.WaitBalloon("Нет открытых кассовых смен.");
            }
        }

        [Fact]
        public void ResetLocksOfATerminal()
        {
            using (var tray = Tray.Start())
            {
                tray.Click("manualResetLocksToolStripMenuItem");
                Choose(tray, "Терминал 2");
                EnterPin(tray, Pin);
                tray.WaitBalloon("Блокировка сброшена");
                // After choosing terminal 2 and entering the PIN, the only lock left in the state
                // has no order ids.
                Assert.Empty(tray.State.Locks.Single().OrderIds);
            }
        }

        [Fact]
        public void AllowAndForbidOrderEditsOnFiscalErrors()
        {
            using (var tray = Tray.Start())
            {
                // Only one of the allow and disallow items is shown at a time, depending on the
                // saved flag. Each switch asks for the PIN.
                tray.Click("allowEditOrderWithFiscalizationErrorToolStripMenuItem");
                EnterPin(tray, Pin);
                tray.WaitBalloon("Разрешено изменение заказов");
                Assert.True(tray.State.EditOrderWithFiscalizationError);
                Assert.True(tray.Available("disallowEditOrderWithFiscalizationErrorToolStripMenuItem"));
                Assert.False(tray.Available("allowEditOrderWithFiscalizationErrorToolStripMenuItem"));

                tray.Click("disallowEditOrderWithFiscalizationErrorToolStripMenuItem");
                EnterPin(tray, Pin);
                tray.WaitBalloon("Запрещено изменение заказов");
                Assert.False(tray.State.EditOrderWithFiscalizationError);
            }
        }

        /// <summary>
        /// Each case names a menu item, the start of a row expected in the file and the line count,
        /// which includes the header. The first case shows CSV quoting: a field holding a semicolon
        /// and quotes is wrapped in quotes with the inner quotes doubled. The second shows an empty
        /// external number written as an empty field.
        /// </summary>
        [Theory]
        [InlineData("exportOpenCommonOrdersToolStripMenuItem", "Сайт;\"W-7; \"\"срочно\"\"\";", 3)]
        [InlineData("exportClosedCommonOrdersToolStripMenuItem", "Касса;;", 2)]
        [InlineData("exportOpenDeliveryOrdersToolStripMenuItem", "Колл-центр;D-15;", 2)]
        [InlineData("exportClosedDeliveryOrdersToolStripMenuItem", "Колл-центр;D-12;", 2)]
        public void ExportOrdersToANewCsvFile(string item, string rowStart, int lines)
        {
            using (var tray = Tray.Start())
            {
                var path = Path.Combine(tray.Dir, "orders.csv");
                tray.Click(item);
                // The save dialog is matched by type name. The path goes into its first text box,
                // or its first empty combo box, and Save is pressed.
                tray.Enter(tray.WaitForm<Form>(f => f.GetType().Name == "DialogForm"), path, "Save");
                tray.WaitBalloon("Заказы экспортированы");
                var csv = File.ReadAllLines(path);
                Assert.StartsWith("Источник заказа;Внешний номер заказа;", csv[0]);
                Assert.Equal(lines, csv.Length);
                Assert.Contains(csv, l => l.StartsWith(rowStart));
            }
        }

        [Fact]
        public void ExitClosesTheTrayControl()
        {
            using (var tray = Tray.Start())
            {
                tray.Click("exitToolStripMenuItem");
                // Exit ends Application.Run, which completes RunEnded, and by then the form is
                // disposed.
                Assert.True(tray.RunEnded.Wait(TimeSpan.FromSeconds(10)));
                Assert.True(tray.Form.IsDisposed);
            }
        }
    }
}
