/*
 * Builds per-camera recording statistics for one driver or for all drivers, over a time window
 * taken from the request or defaulting to the day before the last hour. For each driver it reports
 * whether the driver is working and whether recording looks current. It also lists each saved
 * interval with its size, along with the audio, resolution and codec found in the stored files.
 */
using System;
using System.Linq;
using Brarovo.beldaVia.VideoStorage;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;
using System.Collections.Generic;

namespace Brarovo.beldaVia.VideoProtocol.VideoInfo
{
    internal class DriverStatisticHelper
    {
        public DriverStatisticList GetStatistic(bool all, Dictionary<string, string> param)
        {
            // The default window ends an hour ago and starts a day before that, so a call at 12:00
            // covers 11:00 yesterday to 11:00 today.
            var to = DateTime.Now.AddHours(-1);
            var from = to.AddDays(-1);

            if (param.ContainsKey("from"))
            {
                // Each bound is parsed as Int32 and converted by IPCameraUtils.FromVideoTime, and
                // either one may be given without the other.
                from = IPCameraUtils.FromVideoTime(Convert.ToInt32(param["from"]));
            }

            if (param.ContainsKey("to"))
            {
                to = IPCameraUtils.FromVideoTime(Convert.ToInt32(param["to"]));
            }

            // Get drivers
            var drivers = new List<IVideoDriver>();
            if (!all)
            {
                // An id parameter is required when all is false. An unknown id yields an empty
                // result rather than an error.
                var found = VideoManager.Instance.GetDriver(new Guid(param["id"]));
                if (found != null) drivers.Add(found);
            }
            else
            {
                drivers.AddRange(VideoManager.Instance.GetDrivers());
            }
            var result = new DriverStatisticList();
            foreach (var driver in drivers)
            {
                // The cast throws InvalidCastException for any driver that is not a VideoDriver.
                var videoDriver = (VideoDriver)driver;
                var statistic = new DriverStatistic(driver.GetId(), videoDriver.IsDriverWorked());
                result.Drivers.Add(statistic);
                var lastFile = Storage.Instance.GetLastSavedFile(driver.GetId().ToString());
                if (lastFile != null)
                {
                    var lastDateTime = lastFile.TimeBeginDateTime.AddSeconds(lastFile.TimeEnd);
                    // Recording counts as current when the last file ended less than 40 minutes
                    // ago. A file starting at 10:00 with TimeEnd 600 ends at 10:10, so it counts
                    // as current at 10:45 but not at 10:55.
                    statistic.NowSave = (DateTime.Now - lastDateTime).TotalMinutes < 40;
                }
                else
                {
                    statistic.NowSave = false;
                }
                var files = Storage.Instance.GetFileInfoForDateTime(driver, from, to, false);
                if (files != null)
                {
                    foreach (var file in files)
                    {
                        // These three values are overwritten for each file, so the last file in
                        // the list decides them.
                        statistic.Audio = file.VideoData.Audio;
                        statistic.Resolution = file.VideoData.Resolution;
                        statistic.Codec = file.VideoData.VideoCodec;
                        statistic.Saved.Add(new VideoInterval(file.VideoData.TimeBeginDateTime, (int)file.VideoData.TimeEnd, file.VideoData.FileSizeKb));
                    }
                }
            }
            return result;
        }
    }
}
