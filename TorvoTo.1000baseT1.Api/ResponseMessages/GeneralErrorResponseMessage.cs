using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class GeneralErrorResponseMessage : ResponseMessage
    {
        /// <summary>
        /// Gets the desctiption of the error.
        /// </summary>
        public GeneralErrorType ErrorType { get; private set; }

        /// <summary>
        /// Gets the textual description of the error.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Optional field indication if a specific CanChannelID is related to the error.
        /// </summary>
        public CanChannelID? RelatedCanChannelID { get; private set; }

        /// <summary>
        /// Optional field indicating if a specific MessageID is related to the error.
        /// </summary>
        public MessageID RelatedMessageID { get; private set; }

        /// <summary>
        /// Byte 0 is the error type and byte 1 the related message ID. An optional byte 2 names the
        /// channel.
        /// </summary>
        protected override void ExtractValues()
        {
            CheckDataLength(2, 3);
            ErrorType = (GeneralErrorType)Data[0];
            RelatedMessageID = (MessageID)Data[1];

            // For example, type 0x01 and message 0x2A give "01h - 2Ah - " followed by the type's
            // display name.
            ErrorMessage = $"{(byte)ErrorType:X2}h - {(byte)RelatedMessageID:X2}h - {ErrorType.GetDisplayName()}";

            // The channel ID is set only when the third byte is present. Otherwise it stays null.
            if (Data.Length >= 3)
            {
                RelatedCanChannelID = (CanChannelID)Data[2];
                ErrorMessage = $"{ErrorMessage} - Channel: {RelatedCanChannelID}";
            }
        }
    }
}
