/*
 * Builds the payload of the request that writes CAN bit-timing settings and operating flags.
 * Callers set the plain properties, then RequestMessage.SendTo calls GetBytes. GetBytes packs them
 * into a fixed nine-byte payload that is sent under MessageID.CanWriteConfigTimeQuanta. Timing
 * values are stored as real counts, and each one is sent minus one.
 */
using TorvoTo._1000baseT1.Api.Misc;
using static TorvoTo._1000baseT1.Api.Utils.Extensions;

namespace TorvoTo._1000baseT1.Api.RequestMessages
{
    /// <summary>
    /// Write CAN time quanta parameters to the SJA1000T2 and enable/disable low speed CAN communication.
    /// </summary>
    public class CanWriteConfigTimeQuantaRequestMessage : RequestMessage
    {
        #region Constants
        /// <summary>
        /// Masks handed to ShiftWithMask for the packed timing bytes; cDataSJWMask and
        /// cDataTimeSegment2Mask split one byte into its high and low nibble.
        /// </summary>
        public  const byte cArbitrationTimeSegment2Mask = 0b_0111_1111;
        public  const byte cDataTimeSegment1Mask        = 0b_0001_1111;
        public  const byte cDataSJWMask                 = 0b_1111_0000;
        public  const byte cDataTimeSegment2Mask        = 0b_0000_1111;
        public  const byte cDataPrescalerMask           = 0b_0001_1111;
        #endregion

        #region Fields
        private bool              _save;
        private CanChannelID      _canChannelID;
        private CanProtocolType   _protocol;
        private bool              _autoStart;
        private bool              _silentMode;
        /// <summary>
        /// The SJW, segment and prescaler fields hold counts exactly as the caller gives them.
        /// GetBytes subtracts one from each, so in the default unchecked context a stored 0 becomes
        /// 255 before any masking.
        /// </summary>
        private byte              _arbitrationSJW;
        private ushort            _arbitrationTimeSegment1;
        private byte              _arbitrationTimeSegment2;
        private ushort            _arbitrationPrescaler;
        private byte              _dataSJW;
        private byte              _dataTimeSegment1;
        private byte              _dataTimeSegment2;
        private byte              _dataPrescaler;
        #endregion

        #region Public
        public override MessageID ID => MessageID.CanWriteConfigTimeQuanta;

        public bool Save
        {
            get => _save;
            set => _save = value;
        }

        public CanChannelID CanChannelID
        {
            get => _canChannelID;
            set => _canChannelID = value;
        }

        public CanProtocolType Protocol
        {
            get => _protocol;
            set => _protocol = value;
        }

        public bool AutoStart
        {
            get => _autoStart;
            set => _autoStart = value;
        }

        public bool SilentMode
        {
            get => _silentMode;
            set => _silentMode = value;
        }

        public byte ArbitrationSJW
        {
            get => _arbitrationSJW;
            set => _arbitrationSJW = value;
        }

        public ushort ArbitrationTimeSegment1
        {
            get => _arbitrationTimeSegment1;
            set => _arbitrationTimeSegment1 = value;
        }

        public byte ArbitrationTimeSegment2
        {
            get => _arbitrationTimeSegment2;
            set => _arbitrationTimeSegment2 = value;
        }

        public ushort ArbitrationPrescaler
        {
            get => _arbitrationPrescaler;
            set => _arbitrationPrescaler = value;
        }

        public byte DataSJW
        {
            get => _dataSJW;
            set => _dataSJW = value;
        }

        public byte DataTimeSegment1
        {
            get => _dataTimeSegment1;
            set => _dataTimeSegment1 = value;
        }

        public byte DataTimeSegment2
        {
            get => _dataTimeSegment2;
            set => _dataTimeSegment2 = value;
        }

        public byte DataPrescaler
        {
            get => _dataPrescaler;
            set => _dataPrescaler = value;
        }
        #endregion

        #region Ctors
        /// <summary>
        /// Write CAN time quanta parameters to the SJA1000T2 and enable/disable
        /// low speed CAN communication.
        /// </summary>
        public CanWriteConfigTimeQuantaRequestMessage() : base()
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
            // Byte 0: bit 7 carries Save, and the channel ID is merged in through
            // ShiftWithMask(3).
            byte config = 0b_0000_0000;
            if (Save)
            {
                config |= 0b_1000_0000;
            }
            config |= ((byte) CanChannelID).ShiftWithMask(3);

            // Byte 1 holds the protocol under the top-two-bit mask, AutoStart at bit 5 and
            // SilentMode at bit 4.
            byte mode = 0b_0000_0000;
            mode |= ((byte)Protocol).ShiftWithMask(0b_1100_0000);

            if (AutoStart)
            {
                mode |= 0b_0010_0000;
            }

            if (SilentMode)
            {
                mode |= 0b_0001_0000;
            }

            // Subtraction promotes the ushort to int, and on little-endian hosts element 0 of the
            // BitConverter output is the low byte, so only the low eight bits are sent. For
            // example, 13 becomes 12 and is sent as 0x0C, while 300 becomes 299 and is sent as
            // 0x2B.
            byte arbitrationTimeSegment1 = System.BitConverter.GetBytes(ArbitrationTimeSegment1 - 1)[0];
            byte arbitrationTimeSegment2 = ((byte) (ArbitrationTimeSegment2 - 1)).ShiftWithMask(cArbitrationTimeSegment2Mask);
            // Cast back to ushort so GetBytes yields two bytes, of which only the first is kept; a
            // prescaler of 1 is sent as 0.
            byte arbitrationPrescaler = System.BitConverter.GetBytes((ushort)(ArbitrationPrescaler - 1))[0];

            byte arbitrationSJW = 0b_0000_0000;
            arbitrationSJW |= ((byte) (ArbitrationSJW - 1)).ShiftWithMask(cArbitrationTimeSegment2Mask);

            byte dataTimeSegment1 = 0b_0000_0000;
            dataTimeSegment1 |= ((byte) (DataTimeSegment1 - 1)).ShiftWithMask(cDataTimeSegment1Mask);

            byte dataConfig = 0b_0000_0000;
            // DataSJW and DataTimeSegment2 share this byte, each reduced by one and placed under
            // its own nibble mask.
            dataConfig |= ((byte) (DataSJW - 1)).ShiftWithMask(cDataSJWMask);
            dataConfig |= ((byte) (DataTimeSegment2 - 1)).ShiftWithMask(cDataTimeSegment2Mask);

            byte dataPrescaler = 0b_0000_0000;
            dataPrescaler |= ((byte) (DataPrescaler - 1)).ShiftWithMask(cDataPrescalerMask);

            // Order is fixed: configuration, mode, four arbitration bytes, then three data-phase
            // bytes.
            return new byte[]
            {
                config,
                mode,

                arbitrationTimeSegment1,
                arbitrationTimeSegment2,
                arbitrationPrescaler,
                arbitrationSJW,

                dataTimeSegment1,
                dataConfig,
                dataPrescaler,
            };
        }
        #endregion
    }
}
