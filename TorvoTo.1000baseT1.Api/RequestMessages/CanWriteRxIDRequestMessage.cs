/*
 * Builds the four-byte payload that writes the CAN receive identifier, with frame-format flags
 * folded into its last byte. The constructor seeds the ID from CAN.cDefaultRxId, and
 * RequestMessage.SendTo runs GetBytes.
 */
using TorvoTo._1000baseT1.Api.Connection.Ports;

namespace TorvoTo._1000baseT1.Api.RequestMessages
{
    /// <summary>
    /// Write the CAN Rx identifier to the SJA1000T2.
    /// </summary>
    public class CanWriteRxIDRequestMessage : RequestMessage
    {
        #region Constants
        /// <summary>
        /// Bit positions of the flags that GetBytes sets in byte 3.
        /// </summary>
        public const byte cExtIDBit    = 7;
        public const byte cFDFBit      = 6;
        #endregion

        #region Fields
        private bool   _extendedIDUsed;
        private bool   _canFDFrameUsed;
        private uint   _canRxID;
        #endregion

        #region Public
        public override MessageID ID => MessageID.CanWriteRxID;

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

        public uint CanRxID
        {
            get => _canRxID;
            set => _canRxID = value;
        }
        #endregion

        #region Ctors
        /// <summary>
        /// Write the CAN Rx identifier to the SJA1000T2.
        /// </summary>
        public CanWriteRxIDRequestMessage() : base()
        {
            _canRxID = CAN.cDefaultRxId;
        }
        #endregion

        #region Overridable / Virtual Protected

        /// <summary>
        /// Gets the message data bytes to send.
        /// </summary>
        /// <returns>byte[]</returns>
        protected override byte[] GetBytes()
        {
            // The mask is chosen by ExtendedIDUsed and applied before the flags are added, so ID
            // bits outside it are cleared.
            uint mask = ExtendedIDUsed ? CAN.cExtendedIDMask : CAN.cIDMask;

            byte[] result = System.BitConverter.GetBytes(CanRxID & mask);

            // A ref local writes straight into the array. On little-endian hosts byte 3 is the
            // ID's most significant byte, so the flags land in its top bits: ExtendedIDUsed at bit
            // 7 and CanFDFrameUsed at bit 6.
            ref byte config = ref result[3];

            if (ExtendedIDUsed)
            {
                config |= 0b_1000_0000;
            }

            if (CanFDFrameUsed)
            {
                config |= 0b_0100_0000;
            }

            return result;
        }
        #endregion
    }
}
