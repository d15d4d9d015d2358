/*
 * Collects the build version, file name and creation time of the framework and video assemblies
 * and turns them into version text. GetVersionInfo reads each assembly's file through FillInfo and
 * attaches the video version reported by VideoManager or IPCameraUtils. GetBraratroVersion and
 * GetVideoVersion then find modules in that result by comparing against the file names held in
 * ModuleFileNames. GetVersionString joins both into a two-line block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using braratroVideoServer.Properties;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.beldaVia.VideoProtocol.VideoInfo
{
    internal class VersionHelper
    {
        #region Nested type: ModuleFileNames

        /// <summary>
        /// Holds the bare file names, without folders, that GetBraratroVersion and GetVideoVersion
        /// look for in VersionInfo.Modules.
        /// </summary>
        private static class ModuleFileNames
        {
            #region Static Fields

            public static readonly string Framework = Path.GetFileName(typeof (Brarovo.Framework.Properties.Resources).Assembly.Location);

            public static readonly string VideoSecurity =
                Path.GetFileName(typeof (VideoManager).Assembly.Location);

            #endregion
        }

        #endregion

        #region Static Fields

        private static readonly ILog Log = LogManager.GetLogger(typeof (VersionHelper));

        #endregion

        public static VersionInfo GetVersionInfo()
        {
            try
            {
                var result = new VersionInfo();
               
                // fill video version info
                var currentVideoFiles = new[]
                {
                    (typeof(Brarovo.Framework.Properties.Resources), null),
                    (typeof(VideoManager), VideoManager.Version),
                    (typeof(IPCameraUtils), IPCameraUtils.Version), 
                };

                // Each tuple pairs a type, whose assembly file is inspected, with the video
                // version to record; the framework assembly gets null.
                foreach (var values in currentVideoFiles)
                {
                    var item = FillInfo(values.Item1.Assembly.Location);
                    // Assemblies without a file on disk are skipped, so the result may hold fewer
                    // than three modules.
                    if (item != null)
                    {
                        item.VideoVersion = values.Item2;
                        result.Modules.Add(item);
                    }
                }
                return result;
            }
            catch (Exception exc)
            {
                // On any failure the error is logged and null is returned instead of a partial
                // result.
                Log.Error("GetVersion error", exc);
            }
            return null;
        }


        private static VersionModuleInfo FillInfo(string fileName)
        {
            // Returns null for an empty path or a file that does not exist.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return null;
            var fInfo = new FileInfo(fileName);
            var fvInfo = FileVersionInfo.GetVersionInfo(fileName);
            return new VersionModuleInfo
            {
                BuildVersion = fvInfo.FileVersion,
                ModuleName = fInfo.Name,
                CreationTime = fInfo.CreationTime,
            };
        }

        /// <summary>
        /// Starts with an empty line, then adds one line for the framework build version and one
        /// for the video version.
        /// </summary>
        public static string GetVersionString(VersionInfo version)
        {
            var sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendLine(Resources.VersionHelper_GetVersionStringVersion + GetBraratroVersion(version));
            sb.AppendLine(Resources.VersionHelper_GetVersionStringVersionVideo + GetVideoVersion(version));
            return sb.ToString();
        }

        public static string GetBraratroVersion(VersionInfo version)
        {
            // Matches on the bare file name, so the module must have been added by GetVersionInfo
            // from that same assembly.
            var info = version.Modules.FirstOrDefault(i => i.ModuleName == ModuleFileNames.Framework);
            return info != null
                       ? info.BuildVersion
                       : Resources.VersionHelper_GetBraratroVersionUnknown;
        }

        /// <summary>
        /// Unlike GetBraratroVersion, this returns the recorded VideoVersion rather than the file's
        /// build version. It falls back to the same unknown text when the module is absent.
        /// </summary>
        public static string GetVideoVersion(VersionInfo version)
        {
            var info = version.Modules.FirstOrDefault(i => i.ModuleName == ModuleFileNames.VideoSecurity);
            return info != null
                       ? info.VideoVersion
                       : Resources.VersionHelper_GetBraratroVersionUnknown;
        }
    }
}
