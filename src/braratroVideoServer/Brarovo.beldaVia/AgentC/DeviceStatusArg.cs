/*
 * Carries a device identifier, a status text and an error flag as event data; all three are set
 * once in the constructor and exposed only through read-only properties, with the error flag
 * defaulting to false.
 */
namespace Brarovo.beldaVia.AgentC
{
    using System;

    public class DeviceStatusArg : EventArgs
    {
        private string deviceId;
        private string status;
        private bool error;

        public DeviceStatusArg(string deviceId, string status, bool error = false)
        {
            this.deviceId = deviceId;
            this.status = status;
            this.error = error;
        }

        public string DeviceId
        {
            get
            {
                return this.deviceId;
            }
        }

        public string Status
        {
            get
            {
                return this.status;
            }
        }

        public bool Error
        {
            get
            {
                return this.error;
            }
        }
    }
}
