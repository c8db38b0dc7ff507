/*
 * Builds the requests that each address one CAN channel. A shared abstract base serializes the
 * chosen channel as the whole payload, and each concrete subclass supplies only the message ID
 * that tells the device which channel operation to run. Callers set CanChannelID before the
 * payload is produced.
 */
using TorvoTo._1000baseT1.Api.Misc;

namespace TorvoTo._1000baseT1.Api.RequestMessages
{
    public abstract class CanChannelIDRequestMessage : RequestMessage
    {
        public CanChannelID CanChannelID { get; set; }

        /// <summary>
        /// The payload is exactly one byte: the numeric value of CanChannelID cast to byte.
        /// </summary>
        protected override byte[] GetBytes()
        {
            return new[]
            {
                (byte)CanChannelID
            };
        }
    }

    /// <summary>
    /// Every subclass below differs only in ID, so a new per-channel command needs just another
    /// subclass returning its MessageID.
    /// </summary>
    public class CanReadConfigurationRequestMessage : CanChannelIDRequestMessage
    {
        public override MessageID ID => MessageID.CanReadConfiguration;
    }

    public class CanSaveConfigurationRequestMessage : CanChannelIDRequestMessage
    {
        public override MessageID ID => MessageID.CanSaveConfiguration;
    }

    public class CanLoadConfigurationRequestMessage : CanChannelIDRequestMessage
    {
        public override MessageID ID => MessageID.CanLoadConfiguration;
    }

    public class CanDefaultConfigurationRequestMessage : CanChannelIDRequestMessage
    {
        public override MessageID ID => MessageID.CanDefaultConfiguration;
    }

    public class CanStartChannelRequestMessage : CanChannelIDRequestMessage
    {
        public override MessageID ID => MessageID.CanStartChannel;
    }

    public class CanStopChannelRequestMessage : CanChannelIDRequestMessage
    {
        public override MessageID ID => MessageID.CanStopChannel;
    }

    public class CanGetTimestampRequestMessage : CanChannelIDRequestMessage
    {
        public override MessageID ID => MessageID.CanGetTimestamp;
    }
}
