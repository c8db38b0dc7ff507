/*
 * Builds a two-byte payload: the raw channel ID, then the echo flags with TX at bit 1 (0x02) and
 * RX at bit 0 (0x01); with both set, the second byte is 0x03.
 */
namespace TorvoTo._1000baseT1.Api.RequestMessages.CANCommunicationControl
{
    public class CanEchoConfigurationRequestMessage : CanChannelIDRequestMessage
    {
        public override MessageID ID => MessageID.CanEchoConfiguration;
        public bool TXEcho { get; set; }
        public bool RXEcho { get; set; }

        public const byte cTxEchoBit = 0x1;
        public const byte cRxEchoBit = 0x0;

        protected override byte[] GetBytes()
        {
            byte echo = 0;

            if (TXEcho)
                echo |= 1 << cTxEchoBit;
            if (RXEcho)
                echo |= 1 << cRxEchoBit;

            return new byte[]
            {
                (byte)CanChannelID,
                echo
            };
        }
    }
}
