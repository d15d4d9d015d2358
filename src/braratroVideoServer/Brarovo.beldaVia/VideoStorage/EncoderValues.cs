/*
 * Parses an encode request. "id" must be a GUID of a driver known to VideoManager, or the
 * constructor throws. "from" and "to" are required numeric video-time values; a missing or
 * non-numeric one throws. baudrate, resolution and fps are optional and stay null when absent.
 * They are kept as raw strings, so each encoder must check them before use.
 */
using System;
using System.Collections.Generic;
using Brarovo.beldaVia.Drivers;

namespace Brarovo.beldaVia.VideoStorage {
    class EncoderValues
    {
        private readonly string baudrate;
        private readonly string resolution;
        private readonly string fps;
        public long From { get; set; }
        public long To { get; set; }
        public IVideoDriver Driver { get; private set; }

        public EncoderValues(IDictionary<string, string> paramValues)
        {
            var stringDriverId = paramValues["id"];
            Driver = VideoManager.Instance.GetDriver(new Guid(stringDriverId));
            if (Driver == null)
            {
                throw new Exception(braratroVideoServer.Properties.Resources.EncoderValues_EncoderValuesDriverNotFound);
            }
            From = Convert.ToInt64(paramValues["from"]);
            To = Convert.ToInt64(paramValues["to"]);
            paramValues.TryGetValue("baudrate", out baudrate);
            paramValues.TryGetValue("resolution", out resolution);
            paramValues.TryGetValue("fps", out fps);
        }

        public string Baudrate
        {
            get { return baudrate; }
        }

        public string Resolution
        {
            get { return resolution; }
        }

        public string Fps
        {
            get { return fps; }
        }
    }
}
