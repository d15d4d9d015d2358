/*
 * Sets up the video agents shared by the tests in the "agent" collection: one whose start fails
 * because its port is held, and one that records two short clips per device before any test runs.
 * Status events from both agents go into one list under a lock, since they can arrive on other
 * threads. Get and Post talk to the working agent's HTTP port, and Dispose stops only that agent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarovo.beldaVia.AgentC;
using Xunit;

namespace Brarovo.beldaVia.Tests
{
    /// <summary>Agents as the Cash Server runs them: one fails to start (busy port), one records two clips per device.</summary>
    public class AgentFixture : IDisposable
    {
        public const string CamXml = "<IPCameraSettings><friendlyName>Касса 1</friendlyName><CameraIP>127.0.0.1</CameraIP><ModelName>Test</ModelName>"
            + "<DriverName>Test</DriverName><Login>admin</Login><Password>secret</Password></IPCameraSettings>";
        public const string AnalogXml = "<VideoDriverSettings><friendlyName>Зал</friendlyName><DevicePath>@device:pnp:test</DevicePath>"
            + "<UseDirectShowToCapture>true</UseDirectShowToCapture></VideoDriverSettings>";

        public readonly VideoAgent Agent = new VideoAgent();
        public readonly VideoAgent FailedAgent = new VideoAgent();
        public readonly List<DeviceStatusArg> Statuses = new List<DeviceStatusArg>();
        public readonly int Port = TestEnv.FreePort();

        public AgentFixture()
        {
            TestEnv.Init();
            // Port 0 lets the system pick a free port; the listener holds it while FailedAgent
            // starts and releases it only afterwards.
            var busy = new TcpListener(IPAddress.Any, 0);
            busy.Start();
            FailedAgent.DeviceStatus += (s, e) => { lock (Statuses) Statuses.Add(e); };
            FailedAgent.Start(((IPEndPoint)busy.LocalEndpoint).Port);
            busy.Stop();

            Agent.DeviceStatus += (s, e) => { lock (Statuses) Statuses.Add(e); };
            Agent.Start(Port);
            Agent.SetupDeviceStr(TestEnv.CamId, "IPCamera", CamXml);
            Agent.SetupDeviceStr(TestEnv.AnalogId, "VideoDriver", AnalogXml);
            // Two start and stop rounds with a 3.5-second pause give each device at least two
            // closed recordings for the storage tests.
            for (int i = 0; i < 2; i++)
            {
                Agent.StartDevice(TestEnv.CamId);
                Agent.StartDevice(TestEnv.AnalogId);
                Thread.Sleep(3500);
                Agent.StopDevice(TestEnv.CamId);
                Agent.StopDevice(TestEnv.AnalogId);
            }
        }

        public Reply Get(string uri)
        {
            return TestEnv.Send(Port, "GET", uri);
        }

        public Reply Post(string uri, byte[] body)
        {
            return TestEnv.Send(Port, "POST", uri, body);
        }

        public DeviceStatusArg[] StatusesOf(string id)
        {
            // Copying to an array inside the lock gives callers a snapshot that later events
            // cannot change.
            lock (Statuses) return Statuses.Where(s => s.DeviceId == id).ToArray();
        }

        public void Record(string id, int ms)
        {
            Agent.StartDevice(id);
            Thread.Sleep(ms);
            Agent.StopDevice(id);
        }

        public void Dispose()
        {
            Agent.Stop();
        }
    }

    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }
}
