using TorvoTo._1000baseT1.Api.Misc;
using System.Linq;

namespace TorvoTo._1000baseT1.Api.RequestMessages
{
    /// <summary>
    /// Read the 1000BASE-T1 register of connected devices.
    /// </summary>
    public class ReadT1RegisterRequestMessage : RequestMessage
    {
        #region Fields
        /// <summary>
        /// Sent first, ahead of the address bytes.
        /// </summary>
        private byte   _device;
        private ushort _registerAddress;
        #endregion

        #region Public
        public override MessageID ID => MessageID.ReadT1Register;

        /// <summary>
        /// 1000BASE-T1 device Id
        /// </summary>
        public byte Device
        {
            get => _device;
            set => _device = value;
        }

        /// <summary>
        /// 1000BASE-T1 register address
        /// </summary>
        public ushort RegisterAddress
        {
            get => _registerAddress;
            set => _registerAddress = value;
        }
        #endregion

        #region Ctors
        /// <summary>
        /// Read the 1000BASE-T1 register of connected devices.
        /// </summary>
        public ReadT1RegisterRequestMessage() : base()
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
            // Three bytes: Device, then the two address bytes in host byte order. On a
            // little-endian host, Device 1 and address 0x0102 give { 0x01, 0x02, 0x01 }.
            return System.BitConverter.GetBytes(RegisterAddress).Prepend(Device).ToArray();
        }
        #endregion
    }
}
