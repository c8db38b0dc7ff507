/*
 * Builds the four-byte payload that writes the CAN transmit identifier, with format and
 * bit-rate-switch flags folded into its last byte. The constructor seeds the ID from
 * CAN.cDefaultTxId, and RequestMessage.SendTo calls GetBytes.
 */
using TorvoTo._1000baseT1.Api.Connection.Ports;

namespace TorvoTo._1000baseT1.Api.RequestMessages
{
    /// <summary>
    /// Write the CAN Tx identifier to the SJA1000T2.
    /// </summary>
    public class CanWriteTxIDRequestMessage : RequestMessage
    {
        #region Constants
        /// <summary>
        /// Bit positions of the three flags that GetBytes sets in byte 3.
        /// </summary>
        public const byte cExtIDBit    = 7;
        public const byte cFDFBit      = 6;
        public const byte cBRSBit      = 5;
        #endregion

        #region Fields
        private bool   _extendedIDUsed;
        private bool   _canFDFrameUsed;
        private bool   _bitRateSwitch;
        private uint   _canTxID;
        #endregion

        #region Public
        public override MessageID ID => MessageID.CanWriteTxID;

        public bool ExtendedIDUsed
        {
            get => _extendedIDUsed;
            set => _extendedIDUsed = value;
        }

        public bool CanFDFrameUsed
        {
            get => _canFDFrameUsed;
            set => _canFDFrameUsed = value;
        }

        public bool BitRateSwitch
        {
            get => _bitRateSwitch;
            set => _bitRateSwitch = value;
        }

        public uint CanTxID
        {
            get => _canTxID;
            set => _canTxID = value;
        }
        #endregion

        #region Ctors
        /// <summary>
        /// Write the CAN Tx identifier to the SJA1000T2.
        /// </summary>
        public CanWriteTxIDRequestMessage() : base()
        {
            _canTxID = CAN.cDefaultTxId;
        }
        #endregion

        #region Overridable / Virtual Protected

        /// <summary>
        /// Gets the message data bytes to send.
        /// </summary>
        /// <returns>byte[]</returns>
        protected override byte[] GetBytes()
        {
            // The mask depends on ExtendedIDUsed and is applied first, so ID bits outside it are
            // cleared before the flags are added.
            uint mask = ExtendedIDUsed ? CAN.cExtendedIDMask : CAN.cIDMask;

            byte[] result = System.BitConverter.GetBytes(CanTxID & mask);

            // A ref local edits the array in place; on little-endian hosts this is the ID's most
            // significant byte.
            ref byte config = ref result[3];

            if (ExtendedIDUsed)
            {
                config |= 0b_1000_0000;
            }

            if (CanFDFrameUsed)
            {
                config |= 0b_0100_0000;
            }

            // Bit 5 marks bit-rate switching. Like the other flags it is set on its own, so it is
            // sent even when CanFDFrameUsed is false.
            if (BitRateSwitch)
            {
                config |= 0b_0010_0000;
            }

            return result;
        }
        #endregion
    }
}
