using Misc1000BaseT1 = TorvoTo._1000baseT1.Api.Misc.CanChannelID;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    /// <summary>
    /// Represents a response message containing the <see cref="Misc1000BaseT1"/> parameter.
    /// </summary>
    public class CanChannelIDResponseMessage : ResponseMessage
    {
        private Misc1000BaseT1 canChannelID;
        public Misc1000BaseT1 CanChannelID
        {
            get => canChannelID;
            private set => canChannelID = value;
        }

        protected override void ExtractValues()
        {
            CheckDataLengthAtLeast(1);
            CanChannelID = (Misc1000BaseT1)Data[0];
        }
    }
}
