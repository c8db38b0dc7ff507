using TorvoTo._1000baseT1.Api.Misc;
using static TorvoTo._1000baseT1.Api.Utils.Extensions;

namespace TorvoTo._1000baseT1.Api.RequestMessages
{
    /// <summary>
    /// Enable the 1000BASE-T1 Test Mode of the connected device.
    /// </summary>
    public class T1_1000TestModeRequestMessage : RequestMessage
    {
        #region Constants
        /// <summary>
        /// Three bits wide, so at most eight test modes fit; the rest of the single payload byte
        /// stays zero here.
        /// </summary>
        public const byte cTestModeMask = 0b_0000_0111;
        #endregion

        #region Fields
        private TestMode1000 _testMode;
        #endregion

        #region Public
        public override MessageID ID => MessageID.T1_1000TestMode;

        public TestMode1000 TestMode
        {
            get => _testMode;
            set => _testMode = value;
        }
        #endregion

        #region Ctors
        /// <summary>
        /// Enable the 1000BASE-T1 Test Mode of the connected device.
        /// </summary>
        public T1_1000TestModeRequestMessage() : base()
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
            byte config = 0b_0000_0000;
            // The enum value is cast to byte before masking, so only its low eight bits take part.
            config |= ((byte) TestMode).ShiftWithMask(cTestModeMask);

            return new byte[]
            {
                config,
            };
        }
        #endregion
    }
}
