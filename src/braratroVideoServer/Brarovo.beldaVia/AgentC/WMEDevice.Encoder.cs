/*
 * Builds a Windows Media Encoder whose only source group takes video from the capture device named
 * by m_strDeviceName. It subscribes to the encoder's state and error events before configuring the
 * source.
 */
namespace Brarovo.beldaVia.AgentC
{
    using WMEncoderLib;

    public partial class WMEDevice
    {
        /// <summary>
        /// Кодировщик Windows Media Encoder с источником - устройством захвата
        /// </summary>
        private void InitializeEncoder()
        {
            Encoder = new WMEncoder();
            Encoder.OnStateChange += Encoder_OnStateChange;
            Encoder.OnError += Encoder_OnError;

            IWMEncSourceGroup group = Encoder.SourceGroupCollection.Add("SG_1");
            IWMEncSource video = group.AddSource(WMENC_SOURCE_TYPE.WMENC_VIDEO);
            video.SetInput("DEVICE://" + m_strDeviceName, "", "");

            var profile = new WMEncProfile2 { ProfileName = "WMEDevice" };
            // The profile gets a single audience at 300000 bit/s.
            profile.AddAudience(300000);
            group.set_Profile(profile);
        }
    }
}
