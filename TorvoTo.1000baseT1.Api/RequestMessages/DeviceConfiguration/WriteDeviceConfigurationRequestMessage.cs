/*
 * Packs six device settings into two bytes, three per byte, each two bits wide. Each enum is cast
 * to byte and placed with ShiftWithMask under its mask constant. First byte: speed in bits 4–5,
 * master/slave in bits 2–3, auto-negotiation in bits 0–1. Second byte: packet generator in bits
 * 4–5, legacy mode in bits 2–3, user switch in bits 0–1. No mask covers bits 6–7 of either byte,
 * and the two bytes are returned in that order.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.RequestMessages.DeviceConfiguration
{
    public class WriteDeviceConfigurationRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.WriteDeviceConfiguration;
        public SpeedSelection SpeedSelection { get; set; }
        public MasterSlaveSelection MasterSlaveSelection { get; set; }
        public DeviceConfigurationStatus AutoNegotiation { get; set; }
        public DeviceConfigurationStatus PacketGenerator { get; set; }
        public DeviceConfigurationStatus LegacyMode { get; set; }
        public UserSwitch UserSwitch { get; set; }

        public const byte cSpeedSelectionMask = 0b00110000;
        public const byte cMasterSlaveSelectionT1Mask = 0b00001100;
        public const byte cAutoNegotiationMask = 0b00000011;
        public const byte cPacketGeneratorMask = 0b00110000;
        public const byte cLegacyModeMask = 0b00001100;
        public const byte cUserSwitchMask = 0b00000011;

        /// <summary>
        /// Each byte starts at zero, and each field is OR-ed in under its own mask; the masks
        /// within a byte do not overlap.
        /// </summary>
        protected override byte[] GetBytes()
        {
            byte firstByte = 0x00;

            firstByte |= ((byte)SpeedSelection).ShiftWithMask(cSpeedSelectionMask);              //Speed selection
            firstByte |= ((byte)MasterSlaveSelection).ShiftWithMask(cMasterSlaveSelectionT1Mask);    //Master/Slave Auto/Master/Slave selection T1
            firstByte |= ((byte)AutoNegotiation).ShiftWithMask(cAutoNegotiationMask);           //Auto-Negotiation On/Off

            byte secondByte = 0x00;

            secondByte |= ((byte)PacketGenerator).ShiftWithMask(cPacketGeneratorMask);    //Packet generator ON/OFF
            secondByte |= ((byte)LegacyMode).ShiftWithMask(cLegacyModeMask);            //Legacy mode ON/OFF
            secondByte |= ((byte)UserSwitch).ShiftWithMask(cUserSwitchMask);            //User Switch

            return new byte[] { firstByte, secondByte };
        }
    }
}
