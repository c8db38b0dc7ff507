/*
 * Decodes a two-byte status reply into flags. byte0 fills the eight T1-prefixed flags from bit 7
 * down to bit 0. byte1 fills the three T-prefixed flags from bit 2 down to bit 0, and the other
 * bits of byte1 are ignored.
 */
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.ResponseMessages;

public class ReadStatusResponseMessage : ResponseMessage
{
    public bool T1LegacyMode { get; private set; }
    public bool T1PacketGeneratorEnabled { get; private set; }
    public bool T1IsMaster { get; private set; }
    public bool T1InversedPolarity { get; private set; }
    public bool T1AutoNegotiationDone { get; private set; }
    public bool T1AutoNegotiationEnabled { get; private set; }
    public bool T1_1000LinkUp { get; private set; }
    public bool T1_100LinkUp { get; private set; }

    public bool TIsMaster { get; private set; }
    public bool TLinkUp { get; private set; }
    public bool TX100LinkUp { get; private set; }

    protected override void ExtractValues()
    {
        // Any length other than exactly two throws DataException. Because Create sets Data, the
        // exception comes out of ResponseMessage.Create.
        CheckDataLength(2);

        var byte0 = Data[0];
        T1LegacyMode = byte0.GetBit(7);
        T1PacketGeneratorEnabled = byte0.GetBit(6);
        T1IsMaster = byte0.GetBit(5);
        T1InversedPolarity = byte0.GetBit(4);
        T1AutoNegotiationDone = byte0.GetBit(3);
        T1AutoNegotiationEnabled = byte0.GetBit(2);
        T1_1000LinkUp = byte0.GetBit(1);
        T1_100LinkUp = byte0.GetBit(0);

        var byte1 = Data[1];
        TIsMaster = byte1.GetBit(2);
        TLinkUp = byte1.GetBit(1);
        TX100LinkUp = byte1.GetBit(0);
    }
}
