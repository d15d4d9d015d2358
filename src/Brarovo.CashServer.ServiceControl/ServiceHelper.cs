using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace Brarovo.CashServer.ServiceControl
{
    /// <summary>
    /// Запуск, остановка и перезапуск службы кассового сервера.
    /// Вне Windows служба работает под mono-service: её pid хранится в lock-файле.
    /// </summary>
    internal static class ServiceHelper
    {
        /// <summary>
        /// One limit shared by the Windows service waits and by WaitFor on the lock file; a start
        /// or stop that takes longer throws.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private static string ServiceName
        {
            get { return ConfigurationManager.AppSettings["CashServerServiceName"] ?? "BrarovoCashServer"; }
        }

        private static string LockFile
        {
            // The default lock path depends on the service name, e.g. "BrarovoCashServer" gives
            // "<temp>/BrarovoCashServer.lock", so renaming the service also moves it.
            get { return ConfigurationManager.AppSettings["CashServerServiceLockFile"] ?? Path.Combine(Path.GetTempPath(), ServiceName + ".lock"); }
        }

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static void StartService()
        {
            StartService(string.Empty);
        }

        public static void RestartService(string arguments)
        {
            // Stop returns only once the service is down or its lock file is gone, so the start
            // that follows does not meet the old instance.
            StopService();
            StartService(arguments);
        }

        public static void StopService()
        {
            if (IsWindows)
            {
                using (var controller = new ServiceController(ServiceName))
                {
                    if (controller.Status != ServiceControllerStatus.Stopped)
                    {
                        controller.Stop();
                    }
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
                }
                return;
            }
            // With no lock file there is no recorded mono-service instance, so stopping does
            // nothing.
            if (!File.Exists(LockFile))
            {
                return;
            }
            // The lock file holds the pid. Stop completes only when the process removes its lock
            // file; otherwise WaitFor throws after the timeout.
            using (var kill = Process.Start("kill", File.ReadAllText(LockFile).Trim()))
            {
                kill.WaitForExit();
            }
            WaitFor(() => !File.Exists(LockFile));
        }

        private static void StartService(string arguments)
        {
            if (IsWindows)
            {
                using (var controller = new ServiceController(ServiceName))
                {
                    // Split on single spaces with empty parts dropped, so an argument containing a
                    // space arrives as several.
                    controller.Start(arguments.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    controller.WaitForStatus(ServiceControllerStatus.Running, Timeout);
                }
                return;
            }
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var exe = Path.GetFullPath(Path.Combine(baseDirectory, ConfigurationManager.AppSettings["CashServerServiceExe"] ?? "Brarovo.CashServer.exe"));
            // Example result: -l:"<lock>" -n:BrarovoCashServer -d:"<base>"
            // "<base>/Brarovo.CashServer.exe" service <arguments>.
            var commandLine = string.Format("-l:\"{0}\" -n:{1} -d:\"{2}\" \"{3}\" {4} {5}", LockFile, ServiceName, baseDirectory, exe,
                ConfigurationManager.AppSettings["CashServerServiceArguments"] ?? "service", arguments);
            using (var monoService = Process.Start(new ProcessStartInfo("mono-service", commandLine) { UseShellExecute = false }))
            {
                // This waits only for the launcher; readiness is judged by the lock file
                // appearing.
                monoService.WaitForExit();
            }
            WaitFor(() => File.Exists(LockFile));
        }

        private static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                // The condition is checked before the deadline, so one already true returns at
                // once; polling every 100 ms gives about 300 checks.
                if (DateTime.UtcNow > deadline)
                {
                    throw new System.ServiceProcess.TimeoutException("Служба " + ServiceName + " не ответила за " + Timeout.TotalSeconds + " с");
                }
                Thread.Sleep(100);
            }
        }
    }
}
