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
            var to = DateTime.Now.AddHours(-1);
            var from = to.AddDays(-1);

            if (param.ContainsKey("from"))
            {
                from = IPCameraUtils.FromVideoTime(Convert.ToInt32(param["from"]));
            }

            if (param.ContainsKey("to"))
            {
                to = IPCameraUtils.FromVideoTime(Convert.ToInt32(param["to"]));
            }

            // Get drivers
            var drvList = new List<IVideoDriver>();
            if (!all)
            {
                var found = VideoManager.Instance.GetDriver(new Guid(param["id"]));
                if (found != null) drvList.Add(found);
            }
            else
            {
                drvList.AddRange(VideoManager.Instance.GetDrivers());
            }
            var result = new DriverStatisticList();
            foreach (var driver in drvList)
            {
                // VideoDriver as VideoDriver, value
                var vd = (VideoDriver)driver;
                // DriverStatistic, value
                var v = new DriverStatistic(driver.GetId(), vd.IsDriverWorked());
                // Add DriverStatistic to result DriverList
                result.Drivers.Add(v);
                var lastFile = Storage.Instance.GetLastSavedFile(driver.GetId().ToString());
                if (lastFile != null)
                {
                    var lastDateTime = lastFile.TimeBeginDateTime.AddSeconds(lastFile.TimeEnd);
                    v.NowSave = (DateTime.Now - lastDateTime).TotalMinutes < 40;
                }
                else
                {
                    v.NowSave = false;
                }
                // VideoData ref
                var videoDatas = Storage.Instance.GetFileInfoForDateTime(driver, from, to, false);
                if (videoDatas != null)
                {
                    foreach (var vd1 in videoDatas)
                    {
                        v.Audio = vd1.VideoData.Audio;
                        v.Resolution = vd1.VideoData.Resolution;
                        v.Codec = vd1.VideoData.VideoCodec;
                        // VideoInterval, value
                        var vd1Interval = new VideoInterval(vd1.VideoData.TimeBeginDateTime, (int)vd1.VideoData.TimeEnd, vd1.VideoData.FileSizeKb);
                        v.Saved.Add(vd1Interval);
                    }
                }
            }
            return result;
        }
    }
}
