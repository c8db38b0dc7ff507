/*
 * Decodes the two-byte device configuration reply into six enum settings, three two-bit fields per
 * byte. No base ExtractValues is called, so reading starts at Data[0].
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.ResponseMessages.DeviceConfiguration
{
    public class ReadDeviceConfigurationResponseMessage : ResponseMessage
    {
        public SpeedSelection SpeedSelection { get; private set; }
        public MasterSlaveSelection MasterSlaveSelection { get; private set; }
        public DeviceConfigurationStatus AutoNegotiation { get; private set; }
        public DeviceConfigurationStatus PacketGenerator { get; private set; }
        public DeviceConfigurationStatus LegacyMode { get; private set; }
        public UserSwitch UserSwitch { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(2);
            byte data0 = Data[0];
            // Masks 48, 12 and 3 select bits 5–4, 3–2 and 1–0; the same layout repeats in Data[1]
            // for the packet generator, legacy mode and user switch.
            SpeedSelection = (SpeedSelection)data0.GetMaskedData(48);
            MasterSlaveSelection = (MasterSlaveSelection)data0.GetMaskedData(12);
            AutoNegotiation = (DeviceConfigurationStatus)data0.GetMaskedData(3);

            byte data1 = Data[1];
            PacketGenerator = (DeviceConfigurationStatus)data1.GetMaskedData(48);
            LegacyMode = (DeviceConfigurationStatus)data1.GetMaskedData(12);
            UserSwitch = (UserSwitch)data1.GetMaskedData(3);
        }
    }
}
