/*
 * Runs a tray icon that controls and monitors the cash server service, hosted by a borderless form
 * that is never shown on screen. On Load the form creates one CashServerServiceProxy and
 * subscribes to its connection, notification, restart and shutdown events. Every time the tray
 * menu opens, its items are enabled or shown from the proxy's current state. Menu handlers call
 * the proxy or ServiceHelper, ask for input through chooser, PIN and save-file dialogs, and report
 * each outcome or caught exception as a balloon tip. Dispose detaches the event handlers and
 * disposes the proxy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Brarovo.CashServer.Services.Core;
using Brarovo.Front.Localization.Resources;
using Brarovo.Framework.Common;
using Brarovo.CashServer.ServiceControl.Properties;
using Brarovo.CashServer.Services;
using Brarovo.Common.Csv;

namespace Brarovo.CashServer.ServiceControl
{
    public sealed partial class ServiceControl : Form
    {
        /// <summary>
        /// Captured in the constructor, after InitializeComponent has created the first controls.
        /// FromCurrentSynchronizationContext throws if no synchronization context is current, so
        /// the form has to be constructed on the UI thread. Continuations scheduled on it run back
        /// on that thread.
        /// </summary>
        private readonly TaskScheduler uiScheduler;
        /// <summary>
        /// Created in ServiceControl_Load rather than in the constructor, so it is null until Load
        /// has run. Every menu handler and RefreshMenuItems relies on Load having run first.
        /// </summary>
        private CashServerServiceProxy remoteProxy;

        public ServiceControl()
        {
            InitializeComponent();

            // The icon starts in its disabled look and only switches when the proxy reports a
            // connection change.
            notifyIcon.Icon = Resources.BrarovoDisabled;
            uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // Replaces the title set in InitializeComponent.
            Text = "braratro Cash Server Service Control";
        }

        /// <summary>
        /// Subscribes before the first RefreshMenuItems, so the menu reflects the proxy state from
        /// the start and events that arrive later are handled.
        /// </summary>
        private void ServiceControl_Load(object sender, EventArgs e)
        {
            remoteProxy = new CashServerServiceProxy();
            remoteProxy.OnServiceConnectionChanged += remoteProxy_OnServiceConnectionChanged;
            remoteProxy.RestartRequired += RemoteProxyRestartRequired;
            remoteProxy.ClientNotification += OnClientNotification;
            remoteProxy.ShutdownRequired += RemoteProxy_ShutdownRequired;

            RefreshMenuItems();
            contextMenuTrayIcon.Refresh();
        }

        /// <summary>
        /// Only one plugins window is allowed: an open one is restored and brought forward.
        /// Otherwise a new one is shown modally, which blocks this handler until it closes.
        /// </summary>
        private void pluginsStripMenuItem_Click(object sender, EventArgs e)
        {
            var existingPluginsForm = Application.OpenForms.OfType<PluginsForm>().FirstOrDefault();

            if (existingPluginsForm != null)
            {
                existingPluginsForm.WindowState = FormWindowState.Normal;
                existingPluginsForm.Activate();
            }
            else
            {
                var pluginsForm = new PluginsForm(remoteProxy);
                pluginsForm.ShowDialog();
            }
        }

        /// <summary>
        /// Shows the reason as a balloon with a 500 ms timeout, then stops the service through
        /// ServiceHelper.
        /// </summary>
        private void RemoteProxy_ShutdownRequired(string reason)
        {
            ShowBalloonTip(reason, 500);
            ServiceHelper.StopService();
        }

        /// <summary>
        /// Returns false only when the proxy has no default configuration. True means the
        /// registration flow ran, not that registration succeeded, because RegisterTerminal also
        /// returns on cancel or disconnect.
        /// </summary>
        private bool TryRegisterTerminal()
        {
            var cfg = remoteProxy.DefaultConfigParams;
            if (cfg == null)
            {
                return false;
            }
            RegisterTerminal(cfg);
            return true;

        }

        /// <summary>
        /// Loops until the user cancels the form, the proxy is disconnected, or the server accepts
        /// the registration. The form is skipped on the first pass only when a Code is already set
        /// and is shown on every pass after that. For example, with a preset code that the server
        /// rejects, the error is stored and the form then reopens so the user can edit the values
        /// and retry.
        /// </summary>
        private void RegisterTerminal(Services.ConnectionManager.ServerConfigParams configParams)
        {
            if (configParams == null)
            {
                throw new ArgumentNullException("configParams");
            }

            bool showRegisterForm = configParams.Code.IsNullOrEmpty();
            while (true)
            {
                if (showRegisterForm && !TerminalRegisterForm.ShowTerminalRegisterForm(configParams))
                {
                    return;
                }
                if (!remoteProxy.Connected)
                {
                    return;
                }
                showRegisterForm = true;
                string error;
                if (remoteProxy.RegisterTerminal(configParams, out error))
                {
                    return;
                }
                // Stored on configParams before the form is shown again on the next pass.
                configParams.ErrorMessage = error;
            }
        }

        /// <summary>
        /// Only swaps the icon; the menu items pick up the new state on the next menu opening.
        /// </summary>
        private void remoteProxy_OnServiceConnectionChanged(object sender, EventArgs<bool> args)
        {
            notifyIcon.Icon = args.Value ? Resources.Brarovo : Resources.BrarovoDisabled;
        }

        /// <summary>
        /// The Joining, Terminated and Running states each handle the notification and return,
        /// ignoring its description. A null state, or any other state, falls through to show the
        /// description with the given timeout, unless the description is empty.
        /// </summary>
        private void OnClientNotification(string description, ServerState? state, int timeout)
        {
            if (state != null)
            {
                switch (state)
                {
                    case ServerState.Joining:
                        var syncContext = SynchronizationContext.Current;
                        // Registration runs on a pool thread. The continuation fires only when
                        // that task faults; it runs on uiScheduler and posts the
                        // AggregateException to the captured context, where the throw inside the
                        // callback rethrows it instead of leaving it inside the task.
                        Task.Run(() => TryRegisterTerminal()).ContinueWith(failedTask =>
                        {
                            syncContext.Post(ex =>
                            {
                                throw ExceptionHelper.PrepareForRethrow((Exception)ex);
                            }, failedTask.Exception);
                        }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, uiScheduler);
                        return;
                    case ServerState.Terminated:
                        ShowBalloonTip(CommonLocalResources.CashServerStartup_Stopped, 1);
                        return;
                    case ServerState.Running:
                        ShowBalloonTip(CommonLocalResources.CashServerStartup_Started, 1);
                        return;
                }
            }

            if (!string.IsNullOrEmpty(description))
            {
                ShowBalloonTip(description, timeout);
            }
        }

        /// <summary>
        /// Restarts the service on a pool thread with the server-supplied arguments. The
        /// continuation always runs on uiScheduler, shows the restarting balloon, and then rethrows
        /// any failure through the current context.
        /// </summary>
        private void RemoteProxyRestartRequired(string reason, string arguments)
        {
            ShowBalloonTip(reason, 500);
            Task.Run(() => ServiceHelper.RestartService(arguments)).ContinueWith(task =>
            {
                ShowBalloonTip(CommonLocalResources.CashServerStartup_Restarting, 100);
                // A single inner exception is unwrapped and rethrown on its own; two or more keep
                // the whole AggregateException.
                if (task.Exception != null)
                    SynchronizationContext.Current.Post(ex =>
                    {
                        throw ExceptionHelper.PrepareForRethrow((Exception)ex);
                    }, task.Exception.InnerExceptions.Count == 1
                           ? task.Exception.InnerException
                           : task.Exception);
            }, uiScheduler);
        }

        /// <summary>
        /// Closing this never-shown form also disposes it, which runs Dispose below.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The balloon appears only when no default configuration exists. Failures inside the
        /// registration loop are shown on the register form instead.
        /// </summary>
        private void registerTerminalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!TryRegisterTerminal())
            {
                ShowBalloonTip(CommonLocalResources.ImpossibleRegisterTerminal, 1);
            }
        }

        /// <summary>
        /// Registration is offered only when the proxy reports it is needed, and the restore item
        /// is visible only for terminals. Start and stop are mutually exclusive on Connected. Every
        /// remote operation needs a connection, and the manual lock reset also requires the main
        /// cash. When disconnected, the allow/disallow visibility is left as it was last set, with
        /// both items disabled.
        /// </summary>
        private void RefreshMenuItems()
        {
            registerTerminalToolStripMenuItem.Visible = registerTerminalToolStripMenuItem.Enabled = remoteProxy.TerminalRegistrationNeeded;

            resetTerminalSynchronizationToolStripMenuItem.Visible = remoteProxy.IsTerminal;

            startServiceToolStripMenuItem.Enabled = !remoteProxy.Connected;
            stopServiceToolStripMenuItem.Enabled = remoteProxy.Connected;

            pluginsStripMenuItem.Enabled = remoteProxy.Connected;

            serviceToolsToolStripMenuItem.Enabled = remoteProxy.Connected;
            braratroCardOperationsToolStripMenuItem.Enabled = remoteProxy.Connected;
            braratroCardForceSynchronizeToolStripMenuItem.Enabled = remoteProxy.Connected;
            braratroCardShowDiagnosticsToolStripMenuItem.Enabled = remoteProxy.Connected;

            emergencyOperationsToolStripMenuItem.Enabled = remoteProxy.Connected;
            cafeSessionEmergencyCloseToolStripMenuItem.Enabled = remoteProxy.Connected;
            allowEditOrderWithFiscalizationErrorToolStripMenuItem.Enabled = remoteProxy.Connected;
            disallowEditOrderWithFiscalizationErrorToolStripMenuItem.Enabled = remoteProxy.Connected;
            manualResetLocksToolStripMenuItem.Enabled = remoteProxy.Connected && remoteProxy.IsMainCash;

            exportOrdersToolStripMenuItem.Enabled = remoteProxy.Connected;
            exportCommonOrdersToolStripMenuItem.Enabled = remoteProxy.Connected;
            exportOpenCommonOrdersToolStripMenuItem.Enabled = remoteProxy.Connected;
            exportClosedCommonOrdersToolStripMenuItem.Enabled = remoteProxy.Connected;
            exportDeliveryOrdersToolStripMenuItem.Enabled = remoteProxy.Connected;
            exportOpenDeliveryOrdersToolStripMenuItem.Enabled = remoteProxy.Connected;
            exportClosedDeliveryOrdersToolStripMenuItem.Enabled = remoteProxy.Connected;

            // Asks the server for the current flag so that exactly one of the allow/disallow items
            // is shown.
            if (remoteProxy.Connected)
            {
                ChangeEditOrderWithFiscalizationErrorToolStripMenuItemsVisibility(remoteProxy.GetEditOrderWithFiscalizationError());
            }
        }

        /// <summary>
        /// Refreshing on every opening keeps the items in step with connection changes since the
        /// last time the menu was shown.
        /// </summary>
        private void contextMenuTrayIcon_Opening(object sender, CancelEventArgs e)
        {
            RefreshMenuItems();
        }

        private void startServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ServiceHelper.StartService();
        }

        private void stopServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ServiceHelper.StopService();
        }

        /// <summary>
        /// A failure is shown as the localized error text followed by the exception message on a
        /// new line.
        /// </summary>
        private void braratroCardForceSynchronizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                remoteProxy.ForceSynchronize();
                ShowBalloonTip(BraratroCard51LocalResources.ForceSyncStartedSuccessfully, 1);
            }
            catch (Exception ex)
            {
                ShowBalloonTip(BraratroCard51LocalResources.ForceSyncError + Environment.NewLine + ex.Message, 1);
            }
        }

        private void braratroCardShowDiagnosticsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var diagStatus = remoteProxy.ShowDiagnostics();
                ShowBalloonTip(diagStatus, 1);
            }
            catch (Exception ex)
            {
                ShowBalloonTip(ex.Message, 1);
            }
        }

        /// <summary>
        /// Sessions are key/value pairs: the key identifies the session and the value is the text
        /// shown in the chooser. The array snapshot keeps the chosen index pointing at the same
        /// pair that was displayed. An empty or null result throws, and the catch below turns that
        /// into a balloon. A chooser index of -1 or a null PIN ends the operation with no message.
        /// </summary>
        private void cafeSessionEmergencyCloseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var sessions = remoteProxy.GetNotClosedSessions();
                if (sessions == null || !sessions.Any())
                {
                    throw new BrarovoException("Нет открытых кассовых смен.");
                }
                var sessionsArray = sessions.ToArray();
                var sessionsInfoStrings = sessionsArray.Select(i => i.Value).ToList();
                int selectedIndex = GetChooserDialogSelectedItemIndex("Открытые кассовые смены", sessionsInfoStrings);
                if (selectedIndex > -1)
                {
                    var sessionId = sessionsArray[selectedIndex].Key;
                    var userPin = GetUserPin();
                    if (userPin != null)
                    {
                        remoteProxy.EmergencyClose(sessionId, userPin);
                        ShowBalloonTip("Кассовая смена закрыта", 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip(ex.Message, 1);
            }
        }

        /// <summary>
        /// Works like the session close: each value supplies the TerminalName shown in the chooser
        /// and the OrderLocks that are sent back with the chosen key. An empty result, a cancelled
        /// chooser and a missing PIN are handled the same way.
        /// </summary>
        private void manualResetLocksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var locksByTerminals = remoteProxy.GetLocksByTerminals();
                if (locksByTerminals == null || !locksByTerminals.Any())
                {
                    throw new BrarovoException("Нет блокировок, которые можно сбросить.");
                }
                var locksByTerminalsArray = locksByTerminals.ToArray();
                var locksByTerminalsStrings = locksByTerminalsArray.Select(i => i.Value.TerminalName).ToList();
                int selectedIndex = GetChooserDialogSelectedItemIndex("Текущие блокировки", locksByTerminalsStrings);
                if (selectedIndex > -1)
                {
                    var terminalInfo = new
                    {
                        terminal = locksByTerminalsArray[selectedIndex].Key,
                        locks = locksByTerminalsArray[selectedIndex].Value.OrderLocks
                    };
                    var userPin = GetUserPin();
                    if (userPin != null)
                    {
                        remoteProxy.ResetLocks(terminalInfo.terminal, terminalInfo.locks, userPin);
                        ShowBalloonTip("Блокировка сброшена", 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip(ex.Message, 1);
            }
        }

        private void allowEditOrderWithFiscalizationErrorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetEditOrderWithFiscalizationError(true);
        }

        private void disallowEditOrderWithFiscalizationErrorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetEditOrderWithFiscalizationError(false);
        }

        /// <summary>
        /// The menu items are swapped only after the server call returns. On an exception they stay
        /// as they were and only the message is shown.
        /// </summary>
        private void SetEditOrderWithFiscalizationError(bool canEditOrder)
        {
            try
            {
                var userPin = GetUserPin();
                if (userPin != null)
                {
                    remoteProxy.SetEditOrderWithFiscalizationError(canEditOrder, userPin);
                    ShowBalloonTip(canEditOrder ? "Разрешено изменение заказов при ошибках фискального регистратора" : "Запрещено изменение заказов при ошибках фискального регистратора", 1);
                    ChangeEditOrderWithFiscalizationErrorToolStripMenuItemsVisibility(canEditOrder);
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip(ex.Message, 1);
            }
        }

        /// <summary>
        /// Only one of the pair is ever visible: true shows "disallow" and false shows "allow".
        /// </summary>
        private void ChangeEditOrderWithFiscalizationErrorToolStripMenuItemsVisibility(bool editOrderWithFiscalizationErrorState)
        {
            allowEditOrderWithFiscalizationErrorToolStripMenuItem.Visible = !editOrderWithFiscalizationErrorState;
            disallowEditOrderWithFiscalizationErrorToolStripMenuItem.Visible = editOrderWithFiscalizationErrorState;
        }

        /// <summary>
        /// Each export handler follows one pattern. A null path means the dialog was cancelled;
        /// otherwise the fixed Russian column captions and the proxy's records are written to CSV.
        /// A wrong extension or a server error ends up in the catch.
        /// </summary>
        private void exportOpenCommonOrdersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var filePath = GetFilePath("Экспортировать обычные заказы", "csv");
                if (filePath != null)
                {
                    var headers = new List<string> { "Источник заказа", "Внешний номер заказа", "Дата создания заказа", "Время создания заказа", "Внутренний номер заказа", "Сумма заказа", "Статус заказа" };
                    var records = remoteProxy.GetOpenCommonOrdersData();
                    WriteToCsvFile(filePath, headers, records);
                    ShowBalloonTip("Заказы экспортированы", 1);
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip(ex.Message, 1);
            }
        }

        private void exportClosedCommonOrdersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var filePath = GetFilePath("Экспортировать закрытые обычные заказы", "csv");
                if (filePath != null)
                {
                    var headers = new List<string> { "Источник заказа", "Внешний номер заказа", "Дата создания заказа", "Время создания заказа", "Дата закрытия заказа", "Время закрытия заказа", "Внутренний номер заказа", "Сумма заказа" };
                    var records = remoteProxy.GetClosedCommonOrdersData();
                    WriteToCsvFile(filePath, headers, records);
                    ShowBalloonTip("Заказы экспортированы", 1);
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip(ex.Message, 1);
            }
        }

        private void exportOpenDeliveryOrdersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var filePath = GetFilePath("Экспортировать доставочные заказы", "csv");
                if (filePath != null)
                {
                    var headers = new List<string> { "Источник заказа", "Внешний номер заказа", "Дата создания заказа", "Время создания заказа", "Внутренний номер заказа", "Сумма заказа", "Тип доставки", "Статус доставки" };
                    var records = remoteProxy.GetOpenDeliveryOrdersData();
                    WriteToCsvFile(filePath, headers, records);
                    ShowBalloonTip("Заказы экспортированы", 1);
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip(ex.Message, 1);
            }
        }

        private void exportClosedDeliveryOrdersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var filePath = GetFilePath("Экспортировать закрытые доставочные заказы", "csv");
                if (filePath != null)
                {
                    var headers = new List<string> { "Источник заказа", "Внешний номер заказа", "Дата создания заказа", "Время создания заказа", "Дата закрытия заказа", "Время закрытия заказа", "Внутренний номер заказа", "Сумма заказа", "Тип доставки" };
                    var records = remoteProxy.GetClosedDeliveryOrdersData();
                    WriteToCsvFile(filePath, headers, records);
                    ShowBalloonTip("Заказы экспортированы", 1);
                }
            }
            catch (Exception ex)
            {
                ShowBalloonTip(ex.Message, 1);
            }
        }

        /// <summary>
        /// For "csv" the filter becomes "csv files (*.csv)|*.csv|All files (*.*)|*.*". The
        /// ShowDialog result is ignored, and cancelling is detected by an empty FileName, which
        /// returns null. A name that does not end in the format's extension throws, so "orders.txt"
        /// chosen under "All files" fails, while "ORDERS.CSV" passes because the check is
        /// case-insensitive.
        /// </summary>
        static private string GetFilePath(string title, string fileFormat)
        {
            var dialog = new SaveFileDialog();
            dialog.Title = title;
            dialog.Filter = fileFormat + " files (*." + fileFormat + ")|*." + fileFormat + "|All files (*.*)|*.*";
            dialog.InitialDirectory = @"C:\";
            dialog.ShowDialog();
            if (dialog.FileName.IsNullOrWhiteSpace())
            {
                return null;
            }
            if (!dialog.FileName.EndsWith("." + fileFormat, StringComparison.OrdinalIgnoreCase))
            {
                throw new BrarovoException("A " + fileFormat + " file has not been selected");
            }
            return dialog.FileName;
        }

        /// <summary>
        /// An already open chooser is retitled, refilled and activated but not waited on, so the
        /// result comes from whatever DialogResult it currently holds. Otherwise a new chooser is
        /// shown modally and disposed. Any result other than OK returns -1, which every caller
        /// treats as a cancel.
        /// </summary>
        static private int GetChooserDialogSelectedItemIndex(string chooserDialogFormText, IList<string> items)
        {
            var chooserDialog = Application.OpenForms.OfType<ChooserDialogForm>().FirstOrDefault();
            if (chooserDialog != null)
            {
                chooserDialog.Text = chooserDialogFormText;
                chooserDialog.SetItems(items, -1);
                chooserDialog.WindowState = FormWindowState.Normal;
                chooserDialog.Activate();
            }
            else
            {
                chooserDialog = new ChooserDialogForm();
                chooserDialog.Text = chooserDialogFormText;
                chooserDialog.SetCancelButtonText("Отмена");
                chooserDialog.SetItems(items, -1);
                chooserDialog.SetColumnsCount(1);
                chooserDialog.ShowDialog();
                chooserDialog.Dispose();
            }
            if (chooserDialog.DialogResult != DialogResult.OK)
            {
                return -1;
            }
            return chooserDialog.SelectedItemIndex;
        }

        /// <summary>
        /// Reuses an open text-type input dialog in the same way as the chooser, otherwise shows
        /// one modally. Returns null unless the result is OK, and callers treat null as cancelled.
        /// Input is cast to string.
        /// </summary>
        static private string GetUserPin()
        {
            var userInputDialog =
                    Application.OpenForms.OfType<InputDialogForm>().FirstOrDefault(i => i.selectedType == InputDialogForm.InputDialogViewType.Text);
            if (userInputDialog != null)
            {
                userInputDialog.WindowState = FormWindowState.Normal;
                userInputDialog.Activate();
            }
            else
            {
                userInputDialog = new InputDialogForm(InputDialogForm.InputDialogViewType.Text);
                userInputDialog.Text = "Введите PIN пользователя";
                userInputDialog.SetCancelButtonText("Отмена");
                userInputDialog.ShowDialog();
                userInputDialog.Dispose();
            }
            if (userInputDialog.DialogResult != DialogResult.OK)
            {
                return null;
            }
            return (string)userInputDialog.Input;
        }

        /// <summary>
        /// Creates a new CsvStream on each call, with ";" as the field separator, and writes the
        /// header row and the records to the path.
        /// </summary>
        static private void WriteToCsvFile(string path, IEnumerable<string> headers, IEnumerable<IEnumerable<string>> records)
        {
            var csvStream = new CsvStream(";", new[] { ',', ';', '"' });
            csvStream.WriteToFile(path, headers, records);
        }

        /// <summary>
        /// Nothing happens unless the warning is confirmed with OK. Confirming restarts the service
        /// with the reset argument rather than calling the proxy.
        /// </summary>
        private void resetTerminalSynchronizationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DialogResult.OK != MessageBox.Show(
                EmergencyOperationsLocalResources.ResetTerminalSynchronizationConfirmation,
                EmergencyOperationsLocalResources.ResetTerminalSynchronization,
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning)
                )
            {
                return;
            }

            ServiceHelper.RestartService("-ResetTerminalSynchronization");
        }

        /// <summary>
        /// The timeout is passed to NotifyIcon in milliseconds. Callers pass 1, 100 or 500, and
        /// every tip is shown with no title and no icon.
        /// </summary>
        private void ShowBalloonTip(string message, int timeout)
        {
            notifyIcon.ShowBalloonTip(timeout, null, message, ToolTipIcon.None);
        }

        /// <summary>
        /// The handlers are detached before the proxy is disposed, so no proxy event can reach a
        /// disposed form. This cleanup sits inside the components check, and InitializeComponent
        /// always sets components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                if (remoteProxy != null)
                {
                    remoteProxy.OnServiceConnectionChanged -= remoteProxy_OnServiceConnectionChanged;
                    remoteProxy.ClientNotification -= OnClientNotification;
                    remoteProxy.RestartRequired -= RemoteProxyRestartRequired;
                    remoteProxy.ShutdownRequired -= RemoteProxy_ShutdownRequired;
                    remoteProxy.Dispose();
                }
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
