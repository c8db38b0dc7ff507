/*
 * Encodes the echo settings of one CAN channel as two bytes: the channel ID, then a flag byte.
 * With both TXEcho and RXEcho set, the flag byte is 2 + 1 = 3.
 */
using TorvoTo._1000baseT1.Api.Misc;

namespace TorvoTo._1000baseT1.Api.RequestMessages;

public class CanEchoConfigurationRequestMessage : RequestMessage
{
    public const byte cTxEchoBit = 1;
    public const byte cRxEchoBit = 0;

    public override MessageID ID { get { return MessageID.CanEchoConfiguration; } }

    public CanChannelID CanChannelID { get; set; }
    public bool TXEcho { get; set; } = false;
    public bool RXEcho { get; set; } = false;

    protected override byte[] GetBytes()
    {
        byte byte0 = 0;
        if (TXEcho)
            byte0 |= 1 << cTxEchoBit;
        if (RXEcho)
            byte0 |= 1 << cRxEchoBit;

        return new[] { (byte)CanChannelID, byte0 };
    }
}
