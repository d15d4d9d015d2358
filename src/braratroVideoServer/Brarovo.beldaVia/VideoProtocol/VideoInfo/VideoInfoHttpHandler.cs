/*
 * Answers commands under the ProtocolInfo.VideoInfo prefix: version and terminal info, driver work
 * statistics, applying an uploaded update or updater archive, rebooting the machine and sending
 * test e-mails. OnCommand strips the prefix and tests the rest against each command in turn. Most
 * commands must match exactly, while the statistics and reboot commands are matched by prefix so
 * they can carry parameters. Replies go out through IServer, exceptions are caught and their
 * message sent back, and unmatched commands return Unprocessed for other listeners.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using log4net;
using Brarovo.Framework.Common;
using Brarovo.beldaVia.Notification;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.beldaVia.VideoProtocol.VideoInfo
{
    internal class VideoInfoHttpHandler : BaseListnerHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VideoInfoHttpHandler));

        /// <summary>
        /// Every matched command, including one that fails, returns ProcessedAndClose.
        /// </summary>
        public override ProcessedRequestResult OnCommand(IServer sender, string httpMethod, string command, Object context)
        {
            if (!command.StartsWith(ProtocolInfo.VideoInfo))
                return ProcessedRequestResult.Unprocessed;
            try
            {
                var cmd = command.Substring(ProtocolInfo.VideoInfo.Length);
                if (cmd == ProtocolInfo.GetVersion)
                {
                    var json = ProtocolHelper.SerializeObject(VideoManager.Instance.VersionInfo);
                    sender.SendString(context, json, false);
                }
                else if (cmd == ProtocolInfo.GetTerminalInfo)
                {
                    var json = ProtocolHelper.SerializeObject(TerminalInfo.Create());
                    sender.SendString(context, json, false);
                }
                // Update
                else if (cmd == ProtocolInfo.DoUpdate)
                {
                    // The updater executable must already be in Config.RootVideoPath. Without it,
                    // nothing is saved and an error text is returned.
                    string updaterFile = Path.Combine(Config.RootVideoPath, "VideoUpdater.exe");
                    if (!File.Exists(updaterFile))
                    {
                        Log.Error("VideoUpdater.exe not found");
                        sender.SendString(context, "VideoUpdater.exe not found", true);
                        return ProcessedRequestResult.ProcessedAndClose;
                    }
                    // The request body is saved under a per-second timestamped name, and that path
                    // is the updater's only argument. The updater is started without waiting, so
                    // the request closes while it runs.
                    var updateArchFile = Path.Combine(Config.RootVideoPath, "Update_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".zip");
                    // Save file
                    sender.SaveBufferToFile(context, updateArchFile);
                    // Update video
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = updaterFile,
                        Arguments = updateArchFile,
                        WorkingDirectory = Config.RootVideoPath,
                        UseShellExecute = false,
                        ErrorDialog = false,
                        CreateNoWindow = true
                    });
                }
                else if (cmd == ProtocolInfo.DoUpdateUpdater)
                {
                    // Updates the updater itself. The uploaded archive is saved under VideoUpdate
                    // and extracted into a folder of the same timestamped name, and its files are
                    // then copied over those in the root folder.
                    var curDir = Config.RootVideoPath;
                    var updateDir = Path.Combine(curDir, "VideoUpdate");
                    if (!Directory.Exists(updateDir)) Directory.CreateDirectory(updateDir);
                    var updateArchName = "UpdaterUpdate_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                    var updateArchFile = Path.Combine(updateDir, updateArchName + ".zip");

                    // Save file
                    sender.SaveBufferToFile(context, updateArchFile);

                    // Update updater
                    var updateTempDir = Path.Combine(updateDir, updateArchName);
                    if (!Directory.Exists(updateTempDir)) Directory.CreateDirectory(updateTempDir);

                    ZipHelper.ExtractZipFile(updateArchFile, updateTempDir, true);
                    // Directory.GetFiles lists only the top level, so files in subfolders of the
                    // archive are not copied; existing files of the same name are overwritten.
                    foreach (var file in Directory.GetFiles(updateTempDir))
                    {
                        var newFileName = Path.Combine(curDir, new FileInfo(file).Name);
                        Log.Info("ApplySettings: " + newFileName);
                        File.Copy(file, newFileName, true);
                    }
                }
                else if (cmd.StartsWith(ProtocolInfo.WorkStatisticForAll))
                {
                    // Because branches are tested in order, a command that starts with both
                    // statistics prefixes goes to the all-drivers branch. The text after the
                    // prefix is parsed as query parameters.
                    var json = ProtocolHelper.SerializeObject(new DriverStatisticHelper()
                        .GetStatistic(true, GetParams(cmd.Substring(ProtocolInfo.WorkStatisticForAll.Length))));
                    sender.SendString(context, json, false);
                }
                // Get work statistic by device
                else if (cmd.StartsWith(ProtocolInfo.WorkStatistic))
                {
                    var json = ProtocolHelper.SerializeObject(new DriverStatisticHelper()
                        .GetStatistic(false, GetParams(cmd.Substring(ProtocolInfo.WorkStatistic.Length))));
                    sender.SendString(context, json, false);
                }
                else if (cmd.StartsWith(ProtocolInfo.RebootComp))
                {
                    Log.Info("Do Reboot");
                    // Runs shutdown -r and waits for it to exit, then returns its standard output
                    // and exit code to the client as text.
                    var rebootProcess = Process.Start(new ProcessStartInfo
                    {
                        FileName = "shutdown",
                        Arguments = "-r",
                        WorkingDirectory = null,
                        UseShellExecute = false,
                        ErrorDialog = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                    });
                    rebootProcess.WaitForExit();
                    var res = new StringBuilder();
                    if (rebootProcess.StandardOutput != null)
                    {
                        var output = rebootProcess.StandardOutput.ReadToEnd();
                        Log.Info("Output: " + output);
                        res.AppendLine("Output: " + output);
                    }
                    Log.Info("Result: " + rebootProcess.ExitCode);
                    res.AppendLine("Result: " + rebootProcess.ExitCode);
                    rebootProcess.Dispose();
                    sender.SendString(context, res.ToString(), false);
                }
                else if (cmd == ProtocolInfo.TestSendEmailError)
                {
                    // isError is true for TestSendEmailError and false for TestSendEmailCamera;
                    // both go through the same helper.
                    ProcessTestEmail(sender, context, true);
                }
                else if (cmd == ProtocolInfo.TestSendEmailCamera)
                {
                    ProcessTestEmail(sender, context, false);
                }
                else
                {
                    // Unknown command
                    Log.Error("Unknown commands: " + cmd);
                    return ProcessedRequestResult.Unprocessed;
                }
                // Close
            }
            catch (Exception e)
            {
                Log.Error("Error process: " + e.Message, e);
                sender.SendString(context, e.Message, false);
            }
            return ProcessedRequestResult.ProcessedAndClose;
        }

        /// <summary>
        /// Reads the notification settings from the request body, so a deserialization failure
        /// escapes to OnCommand's catch. A failure while sending becomes an "Error: " reply with
        /// the exception message; otherwise the reply is OK.
        /// </summary>
        private static void ProcessTestEmail(IServer sender, object context, bool isError)
        {
            var cfg = ProtocolHelper.Deserialize<NotificationConfig>(sender.ReadBuffer(context));
            string resp = "OK";

            try
            {
                VideoNotificationHelper.SendTestMessage(cfg, isError);
            }
            catch (Exception exc)
            {
                resp = "Error: " + exc.Message;
                Log.Error("ProcessTestEmail", exc);
            }

            sender.SendString(context, resp, false);
        }
    }
}
