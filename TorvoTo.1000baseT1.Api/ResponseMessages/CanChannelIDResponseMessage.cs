/*
 * Parses the first data byte of a response into a CanChannelID; each CAN response class derived
 * from it calls this ExtractValues first, so byte 0 is the channel.
 */
using TorvoTo._1000baseT1.Api.Misc;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    /// <summary>
    /// Represents a response message containing the <see cref="CanChannelID"/> parameter.
    /// </summary>
    public class CanChannelIDResponseMessage : ResponseMessage
    {
        private CanChannelID canChannelID;
        public CanChannelID CanChannelID
        {
            get => canChannelID;
            private set => canChannelID = value;
        }

        protected override void ExtractValues()
        {
            CheckDataLengthAtLeast(1);
            CanChannelID = (CanChannelID)Data[0];
        }
    }
}
