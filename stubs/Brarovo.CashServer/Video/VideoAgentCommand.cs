// Stand-in for the Cash Server's side of the video agent: "video <port> [seconds]" starts a VideoAgent on the
// port, sets up and starts the test IP camera (DriverName "Test" at 127.0.0.1), prints its DeviceStatus events,
// records for the given seconds (default 60), then stops the device and the agent.
using System;
using System.Threading;
using Brarovo.beldaVia.AgentC;

namespace Brarovo.CashServer.StandIn.Video
{
    internal static class VideoAgentCommand
    {
        private const string CameraId = "6f1c2a3b-0000-4000-8000-000000000001";
        private const string CameraXml = "<IPCameraSettings><friendlyName>Касса 1</friendlyName><CameraIP>127.0.0.1</CameraIP>"
            + "<ModelName>Test</ModelName><DriverName>Test</DriverName></IPCameraSettings>";

        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Brarovo.CashServer.exe video <port> [seconds]");
                return 1;
            }
            var agent = new VideoAgent();
            agent.DeviceStatus += (sender, e) => Console.WriteLine("DeviceStatus {0}: {1}{2}", e.DeviceId, e.Status, e.Error ? " (error)" : "");
            agent.Start(int.Parse(args[1]));
            agent.SetupDeviceStr(CameraId, "IPCamera", CameraXml);
            agent.StartDevice(CameraId);
            Console.WriteLine("Recording camera {0}, protocol on port {1}", CameraId, args[1]);
            Thread.Sleep(TimeSpan.FromSeconds(args.Length > 2 ? int.Parse(args[2]) : 60));
            agent.StopDevice(CameraId);
            agent.Stop();
            return 0;
        }
    }
}
