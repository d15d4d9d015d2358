using System.Windows.Forms;

namespace Brarovo.CashServer.ServiceControl
{
    public sealed partial class ServiceControl
    {
        // Значок убирается из трея при закрытии: под Mono финализатор NotifyIcon, оставшегося Visible
        // после Dispose, снова скрывает его уже после конца цикла сообщений и роняет процесс при выходе.
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            notifyIcon.Visible = false;
            base.OnFormClosed(e);
        }
    }
}
