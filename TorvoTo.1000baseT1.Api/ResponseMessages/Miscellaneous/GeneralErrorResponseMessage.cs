/*
 * Turns a device error reply into an error type, the ID of the message it concerns, an optional
 * CAN channel and a readable text.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.ResponseMessages.Miscellaneous
{
    public class GeneralErrorResponseMessage : ResponseMessage
    {
        public GeneralErrorType ErrorType { get; private set; }
        public string ErrorMessage { get; private set; }
        public MessageID RelatedMessageID { get; private set; }
        public CanChannelID? RelatedCanChannelID { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(2, 3);

            ErrorType = (GeneralErrorType)Data[0];
            RelatedMessageID = (MessageID)Data[1];

            // For example, type 0x05 about message 0x12 gives "Error 0x05 (MessageID 0x12) - "
            // followed by the display name.
            ErrorMessage = $"Error 0x{(byte)ErrorType:X2} (MessageID 0x{(byte)RelatedMessageID:X2}) - {ErrorType.GetDisplayName()}";

            // Only a third byte sets RelatedCanChannelID and appends the channel to the text;
            // otherwise the channel stays null.
            if (Data.Length >= 3)
            {
                RelatedCanChannelID = (CanChannelID)Data[2];
                ErrorMessage += $" (channel {RelatedCanChannelID})";
            }
        }
    }
}
