using System.Windows.Forms;

namespace Brarovo.CashServer.ServiceControl
{
    public sealed partial class ServiceControl
    {
        // Значок убирается из трея при закрытии: под Mono конструктор NotifyIcon(IContainer) не добавляет значок
        // в components, Dispose формы его не освобождает, и финализатор скрывает значок уже после конца цикла
        // сообщений, роняя или подвешивая процесс при выходе.
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The icon is hidden before the base call, while the message loop is still running.
            notifyIcon.Visible = false;
            base.OnFormClosed(e);
        }
    }
}
