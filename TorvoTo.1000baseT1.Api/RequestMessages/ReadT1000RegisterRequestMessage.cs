using TorvoTo._1000baseT1.Api.Misc;

namespace TorvoTo._1000baseT1.Api.RequestMessages
{
    /// <summary>
    /// Require a specific 1000BASE-T1 identifier when writing/reading 1000BASE-T1 registers of connected devices.
    /// </summary>
    public class ReadT1000RegisterRequestMessage : RequestMessage
    {
        #region Fields
        /// <summary>
        /// The only field, so the payload is exactly one byte; the message ID alone tells this
        /// request apart from other one-byte requests.
        /// </summary>
        private byte _register;
        #endregion

        #region Public
        public override MessageID ID => MessageID.ReadT1000Register;

        /// <summary>
        /// 1000BASE-T1 register number
        /// </summary>
        public byte Register
        {
            get => _register;
            set => _register = value;
        }
        #endregion

        #region Ctors
        /// <summary>
        /// Require a specific 1000BASE-T1 identifier when writing/reading 1000BASE-T1 registers of connected devices.
        /// </summary>
        public ReadT1000RegisterRequestMessage() : base()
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
            // A single byte, sent unchanged with no masking or offset.
            return new byte[]
            {
                Register,
            };
        }
        #endregion
    }
}
