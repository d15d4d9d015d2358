/*
 * Checks whether an IP camera answers a ping within one second, with a LogLevel controlling how
 * much detail is logged. Any exception while parsing the address or pinging is logged and counts
 * as not connected.
 */
using System;
using System.Net.NetworkInformation;
using log4net;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.beldaVia
{
    class ConnectionHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConnectionHelper));

        /// <summary>
        /// Error is an alias with the same value as Minimum.
        /// </summary>
        public enum LogLevel { None, Minimum, Complete, Error = Minimum }

        public static bool? IsConnected(IPCameraSettings cfg)
        {
            return IsConnected(cfg, LogLevel.Complete);
        }

        public static bool? IsConnected(IPCameraSettings cfg, LogLevel logging)
        {
            if (logging == LogLevel.Complete)
                Log.InfoFormat("Test connection for: {0}, url: {1}", cfg.ModelName, cfg.CameraIP);

            var ping = new Ping();
            try {
                string host = new Uri("http://" + cfg.CameraIP).Host;
                if (logging == LogLevel.Complete)
                    Log.Info("IP: " + host);
                PingReply reply = ping.Send(host, 1000);
                if (reply != null && reply.Status == IPStatus.Success)
                {
                    Log.Info("Camera connected, RoundTrip time:" + reply.RoundtripTime);
                    return true;
                }
                // Minimum and Complete log a failure as a warning, and None logs it only at debug
                // level; the success message above is logged at every level.
                if (logging >= LogLevel.Minimum) {
                    Log.Warn("Not connected: " + host);
                } else {
                    Log.Debug("Not connected: " + host);
                }
            }
            catch (Exception e) {
                Log.Error("IsConnected error", e);
            }
            finally {
                ping.Dispose();
            }
            return false;
        }
    }
}
