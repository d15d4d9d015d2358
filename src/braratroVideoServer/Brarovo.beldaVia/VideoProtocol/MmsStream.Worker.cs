/*
 * Runs on a worker thread and broadcasts recorded file segments over HTTP through a WMEncoder COM
 * object, one file at a time. It builds one profile, then for each file adds a source group with
 * mark-in and mark-out points. It starts encoding and blocks on commandEvent before resetting the
 * encoder for the next file. A thread abort stops the encoder and other errors are logged; the
 * finally block releases the COM object and clears the field.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using WMEncoderLib;

namespace Brarovo.beldaVia.VideoProtocol
{
    internal partial class MmsStream
    {
        /// <summary>
        /// Трансляция файлов через Windows Media Encoder (HTTP на порту port)
        /// </summary>
        private void WorkerThread()
        {
            try
            {
                encoder = new WMEncoder();
                encoder.OnStateChange += Encoder_OnStateChange;
                encoder.OnError += Encoder_OnError;
                encoder.Broadcast.set_PortNumber(WMENC_BROADCAST_PROTOCOL.WMENC_PROTOCOL_HTTP, port);

                var profile = new WMEncProfile2 { ProfileName = "MmsStream" };
                // With no baudrate the audience bitrate is 300 * 1000 = 300000.
                var audience = profile.AddAudience((baudrate ?? 300) * 1000);
                if (width.HasValue)
                    audience.set_VideoWidth(0, width.Value);

                foreach (var file in files)
                {
                    Log.InfoFormat("Broadcast {0} [{1}, {2}] on port {3}", file.FileName, file.From, file.To, port);
                    var group = encoder.SourceGroupCollection.Add("SG_1");
                    var source = group.AddSource(WMENC_SOURCE_TYPE.WMENC_VIDEO);
                    source.SetInput(file.FileName, "", "");
                    // Offsets are in seconds and are multiplied by 1000, so From 12 becomes 12000.
                    source.MarkIn = file.From * 1000;
                    source.MarkOut = file.To * 1000;
                    group.set_Profile(profile);

                    commandEvent.Reset();
                    encoder.PrepareToEncode(true);
                    encoder.Start();
                    commandEvent.WaitOne();
                    encoder.Reset();
                }
            }
            catch (ThreadAbortException)
            {
                Log.Info("Broadcast aborted");
                if (encoder != null) encoder.Stop();
            }
            catch (Exception e)
            {
                Log.Error("Broadcast failed", e);
            }
            finally
            {
                if (encoder != null && Marshal.IsComObject(encoder))
                    Marshal.ReleaseComObject(encoder);
                encoder = null;
            }
        }
    }
}
