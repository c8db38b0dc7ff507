using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class ReadDeviceConfigurationResponseMessage : ResponseMessage
    {
        /// <summary>
        /// Speed used by the device.
        /// </summary>
        public SpeedSelection SpeedSelection { get; private set; }

        /// <summary>
        /// Master / Slave Selection used by the device.
        /// </summary>
        public MasterSlaveSelection MasterSlaveSelection { get; private set; }

        /// <summary>
        /// Reports if the Device is configured to activate AutoNegotiation.
        /// </summary>
        public DeviceConfigurationStatus AutoNegotiation { get; private set; }

        /// <summary>
        /// Reports if the Device is configured to send packets.
        /// </summary>
        public DeviceConfigurationStatus PacketGenerator { get; private set; }

        /// <summary>
        /// Reports if the Device is configured to use unspecified modes.
        /// </summary>
        public DeviceConfigurationStatus LegacyMode { get; private set; }

        /// <summary>
        /// Reports how the device has been configured by the user by default.
        /// </summary>
        public UserSwitch UserSwitch { get; private set; }

        /// <summary>
        /// Both bytes use the same layout: three 2-bit fields at bits 4-5, 2-3 and 0-1. Bits 6-7
        /// are not read.
        /// </summary>
        protected override void ExtractValues()
        {
            CheckDataLength(2);

            const byte cSpeedSelectionMask = 0x30;
            const byte cMasterSlaveSelectionMask = 0x0C;
            const byte cAutoNegotiationMask = 0x03;

            // These masks repeat the byte-0 positions on purpose. They must stay in step with the
            // fields they decode.
            const byte cPacketGeneratorMask = 0x30;
            const byte cLegacyModeMask = 0x0C;
            const byte cUserSwitchMask = 0x03;

            // Byte 0 holds speed, master/slave and auto-negotiation. Byte 1 holds packet
            // generator, legacy mode and user switch.
            var byte0 = Data[0];
            SpeedSelection = (SpeedSelection)byte0.GetMaskedData(cSpeedSelectionMask);
            MasterSlaveSelection = (MasterSlaveSelection)byte0.GetMaskedData(cMasterSlaveSelectionMask);
            AutoNegotiation = (DeviceConfigurationStatus)byte0.GetMaskedData(cAutoNegotiationMask);

            var byte1 = Data[1];
            PacketGenerator = (DeviceConfigurationStatus)byte1.GetMaskedData(cPacketGeneratorMask);
            LegacyMode = (DeviceConfigurationStatus)byte1.GetMaskedData(cLegacyModeMask);
            UserSwitch = (UserSwitch)byte1.GetMaskedData(cUserSwitchMask);
        }
    }
}
