/*
 * Builds the two-byte payload that configures 1000BASE-T1 operation. Each enum property is cast to
 * a byte and merged through ShiftWithMask into a two-bit field of one of the bytes. GetBytes runs
 * when RequestMessage.SendTo sends the message as MessageID.WriteDeviceConfiguration.
 */
using TorvoTo._1000baseT1.Api.Misc;
using static TorvoTo._1000baseT1.Api.Utils.Extensions;

namespace TorvoTo._1000baseT1.Api.RequestMessages
{
    /// <summary>
    /// Configure 1000BASE-T1 operation.
    /// </summary>
    public class WriteDeviceConfigurationRequestMessage : RequestMessage
    {
        #region Constants
        /// <summary>
        /// Field masks for the first byte: speed in bits 5-4, master/slave in bits 3-2 and
        /// auto-negotiation in bits 1-0; bits 7-6 are left zero.
        /// </summary>
        public const byte cSpeedSelectionMask      = 0b_0011_0000;
        public const byte cMasterSlaveSelectionT1Mask     = 0b_0000_1100;
        public const byte cAutoNegotiationMask     = 0b_0000_0011;

        /// <summary>
        /// The second byte uses the same bit layout for packet generator, legacy mode and user
        /// switch; these masks match those above only because they apply to a different byte.
        /// </summary>
        public const byte cPacketGeneratorMask     = 0b_0011_0000;
        public const byte cLegacyModeMask          = 0b_0000_1100;
        public const byte cUserSwitchMask          = 0b_0000_0011;
        #endregion

        #region Fields
        /// <summary>
        /// Fields start at each enum's zero value, so properties the caller never sets are still
        /// sent as that value.
        /// </summary>
        private SpeedSelection              _speedSelection;
        private MasterSlaveSelection        _masterSlaveSelection;
        private DeviceConfigurationStatus   _autoNegotiation;
        private DeviceConfigurationStatus   _packetGenerator;
        private DeviceConfigurationStatus   _legacyMode;
        private UserSwitch                  _userSwitch;
        #endregion

        #region Public
        public override MessageID ID => MessageID.WriteDeviceConfiguration;

        public SpeedSelection SpeedSelection
        {
            get => _speedSelection;
            set => _speedSelection = value;
        }

        public MasterSlaveSelection MasterSlaveSelection
        {
            get => _masterSlaveSelection;
            set => _masterSlaveSelection = value;
        }

        public DeviceConfigurationStatus AutoNegotiation
        {
            get => _autoNegotiation;
            set => _autoNegotiation = value;
        }

        public DeviceConfigurationStatus PacketGenerator
        {
            get => _packetGenerator;
            set => _packetGenerator = value;
        }

        public DeviceConfigurationStatus LegacyMode
        {
            get => _legacyMode;
            set => _legacyMode = value;
        }

        public UserSwitch UserSwitch
        {
            get => _userSwitch;
            set => _userSwitch = value;
        }
        #endregion

        #region Ctors
        /// <summary>
        /// Configure 1000BASE-T1 operation.
        /// </summary>
        public WriteDeviceConfigurationRequestMessage() : base()
        {
        }
        #endregion

        #region Overridable / Virtual Protected

        /// <summary>
        /// Gets the message data bytes to send.
        /// </summary>
        /// <returns>byte[]</returns>
        protected override byte[] GetBytes()
        {
            // Fields are OR'ed into a zeroed byte, so their order does not matter as long as the
            // masks stay disjoint.
            byte config1 = 0b_0000_0000;
            config1 |= ((byte) SpeedSelection).ShiftWithMask(cSpeedSelectionMask);
            config1 |= ((byte) MasterSlaveSelection).ShiftWithMask(cMasterSlaveSelectionT1Mask);
            config1 |= ((byte) AutoNegotiation).ShiftWithMask(cAutoNegotiationMask);

            // PacketGenerator and LegacyMode share the DeviceConfigurationStatus enum with
            // AutoNegotiation, so the same numeric values are encoded here.
            byte config2 = 0b_0000_0000;
            config2 |= ((byte) PacketGenerator).ShiftWithMask(cPacketGeneratorMask);
            config2 |= ((byte) LegacyMode).ShiftWithMask(cLegacyModeMask);
            config2 |= ((byte) UserSwitch).ShiftWithMask(cUserSwitchMask);

            // Byte 0 is config1 and byte 1 is config2.
            return new byte[]
            {
                config1,
                config2,
            };
        }
        #endregion
    }
}
