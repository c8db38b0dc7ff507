/*
 * Builds the six-byte payload of a CAN channel configuration request from its properties. Each
 * flag is set with 1 << its bit constant. Each multi-bit field goes through ShiftWithMask with its
 * mask constant, so fields that share a byte must keep their masks and bits apart.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.RequestMessages;

public class CanChannelConfigurationRequestMessage : RequestMessage
{
    public const byte cSaveBit = 7;

    public const byte cAutoStartBit = 5;
    public const byte cSilentModeBit = 4;
    public const byte cCanChannelIDMask = 3;

    /// <summary>
    /// In binary, 192 is 11000000 and 15 is 00001111, so the protocol and arbitration sample point
    /// masks leave bits 5 and 4 of byte1 free for AutoStart and SilentMode.
    /// </summary>
    public const byte cProtocolMask = 192;
    public const byte cArbitrationSamplePointMask = 15;
    public const byte cArbitrationBaudRateMask = 7;
    public const byte cArbitrationSJWMask = 127;

    public const byte cDataSamplePointMask = 15;
    /// <summary>
    /// 112 is 01110000 and the data SJW mask 15 is 00001111, so both fields fit in byte4 without
    /// overlap.
    /// </summary>
    public const byte cDataBaudRateMask = 112;
    public const byte cDataSJWMask = 15;

    public override MessageID ID { get { return MessageID.CanChannelConfiguration; } }
    public bool Save { get; set; } = false;
    public CanChannelID CanChannelID { get; set; }
    public CanProtocolType Protocol { get; set; }
    public bool AutoStart { get; set; } = false;
    public bool SilentMode { get; set; } = false;

    public SamplePoint ArbitrationSamplePoint { get; set; }
    public CanArbitrationBaudRate ArbitrationBaudRate { get; set; }
    public byte ArbitrationSJW { get; set; } = 0;

    public SamplePoint DataSamplePoint { get; set; }
    public CanDataBaudRate DataBaudRate { get; set; }
    public byte DataSJW { get; set; } = 0;

    protected override byte[] GetBytes()
    {
        byte byte0 = 0;
        // With Save set, byte0 gains 1 << 7 = 128 on top of the channel ID field.
        if (Save)
            byte0 |= 1 << cSaveBit;

        byte0 |= ((byte)CanChannelID).ShiftWithMask(cCanChannelIDMask);

        byte byte1 = 0;
        byte1 |= ((byte)Protocol).ShiftWithMask(cProtocolMask);
        if (AutoStart)
            byte1 |= 1 << cAutoStartBit;
        if (SilentMode)
            byte1 |= 1 << cSilentModeBit;
        byte1 |= ArbitrationSamplePoint.ConvertToProtocolValue().ShiftWithMask(cArbitrationSamplePointMask);

        byte byte2 = 0;
        byte2 |= ArbitrationBaudRate.ConvertToProtocolValue().ShiftWithMask(cArbitrationBaudRateMask);

        byte byte3 = 0;
        byte3 |= ArbitrationSJW.ShiftWithMask(cArbitrationSJWMask);

        byte byte4 = 0;
        byte4 |= DataBaudRate.ConvertToProtocolValue().ShiftWithMask(cDataBaudRateMask);
        byte4 |= DataSJW.ShiftWithMask(cDataSJWMask);

        byte byte5 = 0;
        byte5 |= DataSamplePoint.ConvertToProtocolValue().ShiftWithMask(cDataSamplePointMask);

        // The order of this array is the payload layout, and the data sample point sits alone in
        // the last byte.
        return new byte[]
        {
            byte0, byte1, byte2, byte3, byte4, byte5
        };
    }
}
