/*
 * Serves stored camera video as an MMS stream. The constructor validates the request parameters.
 * Start looks up the stored files for the requested time span, replies with their count and the
 * port, and runs WorkerThread on a separate thread only when there is something to stream. The two
 * encoder event handlers share commandEvent with that thread and signal it when the encoder fails
 * or stops. Stop aborts the worker thread if one was started.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using braratroVideoServer.Properties;
using Brarovo.beldaVia.VideoStorage;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;
using WMEncoderLib;

namespace Brarovo.beldaVia.VideoProtocol
{
    internal partial class MmsStream
    {
        #region Static Fields

        private static readonly ILog Log = LogManager.GetLogger(typeof (MmsStream));

        private const string Baudrate = "baudrate";
        private const string Port = "port";
        private const string Width = "width";
        private const string CameraId = "id";
        private const string From = "from";
        private const string To = "to";

        #endregion

        /// <summary>
        /// Starts unsignalled. It is set by Encoder_OnError, and by Encoder_OnStateChange once the
        /// encoder reaches the stopped state.
        /// </summary>
        readonly ManualResetEvent commandEvent = new ManualResetEvent(false);
        private int? baudrate;
        private readonly int port = 8082;
        private int? width;
        private Guid cameraId;
        private readonly long from;
        private readonly long to;
        private WMEncoder encoder;
        private Thread thread;
        private List<StorageFileInfo> files;

        /// <summary>
        /// Port precedence is the built-in 8082, then Config.Instance.HttpPort when it has a value,
        /// then a parsable port request parameter. A missing id, from or to, or an id with no
        /// registered driver, throws. Unparsable baudrate, port or width values are ignored and
        /// keep their earlier value.
        /// </summary>
        public MmsStream(IDictionary<string, string> paramValues)
        {
            if (Config.Instance.HttpPort.HasValue)
            {
                port = Config.Instance.HttpPort.Value;
            }
            if (!paramValues.ContainsKey(CameraId)) throw new Exception("id not fount in request");
            cameraId = new Guid(paramValues[CameraId]);
            if (VideoManager.Instance.GetDriver(cameraId) == null)
                 throw new Exception(Resources.MmsStream_MmsStreamDriverNotFound);
            int tmp;
            if (paramValues.ContainsKey(Baudrate) && Int32.TryParse(paramValues[Baudrate], out tmp))
                baudrate = tmp;
            if (paramValues.ContainsKey(Port) && Int32.TryParse(paramValues[Port], out tmp))
                port = tmp;
            if (paramValues.ContainsKey(Width) && Int32.TryParse(paramValues[Width], out tmp))
                width = tmp;

            if (!paramValues.ContainsKey(From)) throw new Exception("from not fount in request");
            // Convert.ToInt64 throws on a non-numeric value, so a malformed from or to aborts
            // construction.
            from = Convert.ToInt64(paramValues[From]);
            if (!paramValues.ContainsKey(To)) throw new Exception("to not fount in request");
            to = Convert.ToInt64(paramValues[To]);
        }

        private void Encoder_OnError(int hResult)
        {
            Log.Error("Encoder OnError: " + hResult);
            commandEvent.Set();
        }

        private void Encoder_OnStateChange(WMENC_ENCODER_STATE enumState)
        {
            Log.Info("Encoder change state to: " + enumState);
            // Other states are only logged; only the stopped state releases whatever waits on
            // commandEvent.
            if (enumState == WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED)
                commandEvent.Set();
        }

        public void Start(IServer sender, object context)
        {
            files = Brarovo.beldaVia.VideoStorage.Storage.Instance.GetFileInfoForTime(VideoManager.Instance.GetDriver(cameraId), from, to);
            // The client learns the file count and port before any streaming starts, and gets a
            // count of zero when nothing is stored in the span.
            var resp = ProtocolHelper.SerializeObject(new VideoMmsResponce { files = files.Count, port = port });
            sender.SendString(context, resp, false);
            
            if (files.Count > 0)
            {
                thread = new Thread(WorkerThread);
                // The worker runs in a single-threaded apartment because the encoder comes from a
                // COM library.
                thread.SetApartmentState(ApartmentState.STA); 
                thread.Start();
            }
        }

        public void Stop()
        {
            // Does nothing when Start found no files, since no thread was created then.
            if (thread != null) thread.Abort();
        }
    }
}
