/*
 * Gathers the agent's log files into a temporary folder, zips them and uploads the archive to the
 * requesting client through IServer.UploadFile. Both the folder and the archive are removed
 * afterwards. UploadFullAgentLog drives the sequence and calls CopyFile once per log, so any log
 * that does not exist is simply left out of the archive.
 */
using System;
using System.IO;
using log4net;
using Brarovo.Framework.Common;
using Brarovo.beldaVia;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.beldaVia.VideoProtocol
{
    internal class LogHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (LogHelper));

        /// <summary>
        /// Failures are logged and swallowed, so the caller gets no error reply. The finally block
        /// still cleans up whatever was created, whether or not the upload succeeded.
        /// </summary>
        public void UploadFullAgentLog(IServer server, object context)
        {
            Log.Info("UploadFullAgentLog");
            string tmpDir = null;
            string fileName = null;
            try
            {
                var curDir = Config.CashServerPath;
                var logDir = Path.Combine(curDir, "Logs");
                tmpDir = Path.Combine(logDir, "tmp");
                if (!Directory.Exists(tmpDir))
                {
                    Directory.CreateDirectory(tmpDir);
                }
                // The daily agent log is named by today's date and is read from the server root,
                // not from the Logs folder like the other three.
                var agentFileName = string.Format("agent-{0:yyyy-MM-dd}" + ".log", DateTime.Now);
                CopyFile(curDir, agentFileName, tmpDir);
                CopyFile(logDir, "agent-host" + ".log", tmpDir);
                CopyFile(logDir, BeldaViaServer.LogFileNameEncoder + ".log", tmpDir);
                CopyFile(logDir, "ifsf" + ".log", tmpDir);
                fileName = Path.Combine(logDir, $"FullAgentLog_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}" + ".zip");
                // Two requests within the same second produce the same name, so any leftover
                // archive is deleted before zipping.
                if (File.Exists(fileName)) File.Delete(fileName);
                ZipHelper.ZipDir(fileName, tmpDir, null);
                server.UploadFile(context, fileName, true);
                Log.Info("UploadFullAgentLog finished");
            }
            catch (Exception exc)
            {
                Log.Error("Exception", exc);
            }
            finally
            {
                // Both paths are checked because an exception before they were assigned leaves
                // them null.
                if (!string.IsNullOrEmpty(tmpDir) && Directory.Exists(tmpDir)) Directory.Delete(tmpDir, true);
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName)) File.Delete(fileName);
            }
        }

        /// <summary>
        /// Copies only when the source exists, overwriting any copy already in dstDir under the
        /// same name.
        /// </summary>
        public void CopyFile(string dir, string fileName, string dstDir)
        {
            var fullFileName = Path.Combine(dir, fileName);
            if (File.Exists(fullFileName))
            {
                File.Copy(fullFileName, Path.Combine(dstDir, fileName), true);
            }
        }
    }
}
