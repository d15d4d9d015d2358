/*
 * Hosts the tray form on one shared STA thread fed by a queue and runs the server host in process
 * on a free loopback port. Tests get to the form's private fields and its menu Opening handler
 * through reflection. Start writes a seeded state file, passes its path and the server URL through
 * environment variables, and returns once the form has loaded. Every later interaction with the
 * form goes through Invoke or BeginInvoke. Results are polled by WaitUntil. Dispose closes modal
 * dialogs and then the form, stops the host and the service, and deletes the temp directory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Brarovo.CashServer.Services.Core;
using Brarovo.CashServer.StandIn.ServiceControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.CashServer.ServiceControl.Tests
{
    /// <summary>The tray control as Program.Main runs it (Application.Run on one UI thread), against a stand-in Cash Server.</summary>
    internal sealed class Tray : IDisposable
    {
        /// <summary>
        /// One consumer thread runs queued actions in order. Application.Run blocks inside its
        /// action until the form closes, so nothing queued after it runs until then. The assembly
        /// disables parallel tests, so only one form runs at a time.
        /// </summary>
        private static readonly BlockingCollection<Action> UiQueue = new BlockingCollection<Action>();
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        private readonly TaskCompletionSource<bool> runEnded = new TaskCompletionSource<bool>();
        private CashServerService host;

        static Tray()
        {
            // The thread is a background thread so it does not keep the process alive. It is STA
            // because Windows Forms needs that apartment.
            var ui = new Thread(() => { foreach (var action in UiQueue.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "sc-tests-" + Guid.NewGuid().ToString("N"));
        public string StatePath => Path.Combine(Dir, "state.xml");
        public ServiceControl Form { get; private set; }
        public CashServerServiceProxy Proxy => Field<CashServerServiceProxy>("remoteProxy");
        public Task RunEnded => runEnded.Task;

        /// <summary>Runs an action on the UI thread that the tray control runs on.</summary>
        public static void OnUiThread(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            // An exception from the action is stored in the task, so Wait rethrows it on the
            // caller's thread, wrapped in an AggregateException.
            UiQueue.Add(() => { try { action(); done.SetResult(true); } catch (Exception ex) { done.SetException(ex); } });
            done.Task.Wait();
        }

        public static Tray Start(Action<CashServerState> arrange = null, bool startHost = true)
        {
            var tray = new Tray();
            Directory.CreateDirectory(tray.Dir);
            var state = CashServerState.Seed();
            arrange?.Invoke(state);
            state.Save(tray.StatePath);
            // Binding port 0 makes the OS pick a free port. The listener is then stopped so the
            // host can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("CASHSERVER_URL", "tcp://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/CashServer");
            listener.Stop();
            Environment.SetEnvironmentVariable("CASHSERVER_STATE", tray.StatePath);
            if (startHost) tray.StartHost();
            // The Load event completes this source, so the Result below blocks Start until the
            // form has loaded. runEnded completes only once the form's message loop has returned.
            var loaded = new TaskCompletionSource<ServiceControl>();
            UiQueue.Add(() =>
            {
                var form = new ServiceControl();
                form.Load += (s, e) => loaded.SetResult(form);
                Application.Run(form);
                tray.runEnded.SetResult(true);
            });
            tray.Form = loaded.Task.Result;
            // Startup balloons are removed so that later WaitBalloon calls only match new ones.
            tray.ClearBalloons();
            if (startHost) tray.WaitUntil(() => tray.Proxy.Connected);
            return tray;
        }

        public void StartHost()
        {
            host = new CashServerService();
            host.Start(false);
        }

        public void StopHost()
        {
            host?.Stop();
            host = null;
        }

        /// <summary>
        /// Reloads the file on each access, so it shows what the host last saved.
        /// </summary>
        public CashServerState State => CashServerState.Load(StatePath);

        public void Queue(string kind, string text, string arguments, Services.ServerState? state) =>
            CashServerService.Connect().Queue(kind, text, arguments, state, 1);

        /// <summary>
        /// Reads a private instance field of the form. The cast throws if the field's type is not
        /// T.
        /// </summary>
        public T Field<T>(string name) =>
            (T)typeof(ServiceControl).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);

        /// <summary>
        /// Invoke blocks until the UI thread has run the function.
        /// </summary>
        public T Ui<T>(Func<T> func) => (T)Form.Invoke(func);

        public void Ui(Action action) => Form.Invoke(action);

        /// <summary>Opens the tray menu (its Opening refreshes the items) and clicks an item, without waiting for the dialogs it opens.</summary>
        public void Click(string item)
        {
            Ui(OpenMenu);
            // BeginInvoke is used because a click that opens a modal dialog would keep Invoke from
            // returning.
            Form.BeginInvoke(new Action(() => Field<ToolStripMenuItem>(item).PerformClick()));
        }

        /// <summary>Opens the tray menu and tells whether an item is shown in it.</summary>
        public bool Available(string item) => Ui(() =>
        {
            OpenMenu();
            return Field<ToolStripMenuItem>(item).Available;
        });

        /// <summary>What opening the tray menu does (on the UI thread): its Opening handler refreshes the items.</summary>
        public void OpenMenu() =>
            typeof(ServiceControl).GetMethod("contextMenuTrayIcon_Opening", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Form, new object[] { null, new CancelEventArgs() });

        /// <summary>
        /// Returns the first visible open form of the type that passes the filter. It polls until
        /// one exists or the timeout is reached.
        /// </summary>
        public TForm WaitForm<TForm>(Func<TForm, bool> match = null) where TForm : Form =>
            WaitUntil(() => Ui(() => Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible && (match == null || match(f)))));

        public void ClearBalloons() => Ui(() => BalloonForms().ToList().ForEach(f => f.Close()));

        /// <summary>
        /// Balloons are open forms whose type is named BalloonWindow. They match when their text
        /// contains the given text, and on timeout the message lists every balloon shown.
        /// </summary>
        public string WaitBalloon(string text) =>
            WaitUntil(() => Ui(() => BalloonForms().Select(f => f.Text).FirstOrDefault(t => t.Contains(text))),
                () => "balloon '" + text + "'; shown: " + string.Join(" | ", Ui(() => BalloonForms().Select(f => f.Text).ToArray())));

        /// <summary>Clicks the button of an open dialog by its text, without waiting.</summary>
        public void Press(Form dialog, string buttonText) =>
            Form.BeginInvoke(new Action(() => Controls<Button>(dialog).First(b => b.Text == buttonText).PerformClick()));

        /// <summary>Types into the first text box (or combo box) of an open dialog and presses a button.</summary>
        public void Enter(Form dialog, string text, string buttonText)
        {
            // && binds tighter than ||, so the target is the first text box or the first combo box
            // whose text is empty.
            Ui(() => Controls<Control>(dialog).First(c => c is TextBox || c is ComboBox && c.Text == "").Text = text);
            Press(dialog, buttonText);
        }

        public static IEnumerable<T> Controls<T>(Control parent) where T : Control =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls<Control>(c))).OfType<T>();

        public T WaitUntil<T>(Func<T> probe, Func<string> awaited = null)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (true)
            {
                var value = probe();
                // The default value means not yet, so a probe returning false, null or 0 keeps
                // polling. A boolean probe therefore either returns true or throws.
                if (!EqualityComparer<T>.Default.Equals(value, default(T))) return value;
                if (DateTime.UtcNow > deadline) throw new TimeoutException("waited in vain for " + (awaited?.Invoke() ?? typeof(T).Name));
                Thread.Sleep(100);
            }
        }

        private static IEnumerable<Form> BalloonForms() => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "BalloonWindow");

        public void Dispose()
        {
            // Skipped when the form has already exited, as after the Exit menu item.
            if (!RunEnded.IsCompleted)
            {
                // Modal dialogs are closed first, and the pause lets their loops unwind before the
                // form itself is closed.
                Ui(() => Application.OpenForms.Cast<Form>().Where(f => f != Form && f.Modal).ToList().ForEach(f => f.Close()));
                Thread.Sleep(200);
                Ui(() => Form.Close());
                RunEnded.Wait(Timeout);
            }
            StopHost();
            ServiceHelper.StopService();
            Directory.Delete(Dir, true);
        }
    }
}
