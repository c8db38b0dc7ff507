/*
 * Serializes one CAN frame to send as a channel byte, a control flag byte, the CAN ID, a length
 * byte and the frame data. The width of the ID depends on ExtendedIDUsed, so the payload length
 * varies with both the ID kind and the data count.
 */
using TorvoTo._1000baseT1.Api.Connection.Ports;
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.RequestMessages;

public class CanSendMessageRequestMessage : RequestMessage
{
    public const byte cFDFBit = 4;
    public const byte cESIBit = 3;
    public const byte cBRSBit = 2;
    public const byte cRTRBit = 1;
    public const byte cExtendedIDBit = 0;

    public override MessageID ID { get { return MessageID.CanSendMessage; } }
    public CanChannelID CanChannelID { get; set; } = 0;
    //Control bits 1
    public bool FDF { get; set; } = false;
    public bool ESI { get; set; } = false;
    public bool BRS { get; set; } = false;
    public bool RTR { get; set; } = false;
    public bool ExtendedIDUsed { get; set; } = false;
    //CAN message ID data 
    public uint CanID { get; set; } = 0;

    //Frame data
    public List<byte>? FrameData { get; set; } = null;

    protected override byte[] GetBytes()
    {
        byte byte0 = 0;
        byte0 |= ((byte)CanChannelID).ShiftWithMask(3);

        byte byte1 = 0;
        if (FDF)
            byte1 |= 1 << cFDFBit;
        if (ESI)
            byte1 |= 1 << cESIBit;
        if (BRS)
            byte1 |= 1 << cBRSBit;
        if (RTR)
            byte1 |= 1 << cRTRBit;
        if (ExtendedIDUsed)
            byte1 |= 1 << cExtendedIDBit;

        // An extended ID is masked and written as the four bytes of a uint. A standard ID is
        // masked and written as the two bytes of a ushort. Both use BitConverter's machine byte
        // order.
        byte[] canIdBytes = ExtendedIDUsed ? BitConverter.GetBytes(CanID & CAN.cExtendedIDMask) : BitConverter.GetBytes((ushort)(CanID & CAN.cIDMask));

        var bytes = new[] { byte0, byte1 }.Concat(canIdBytes);

        if (FrameData != null)
        {
            // The count goes into a single length byte, so more than 255 bytes cannot be
            // described. For example, a standard ID with 3 data bytes gives 2 + 2 + 1 + 3 = 8
            // bytes.
            if (FrameData.Count > byte.MaxValue)
                throw new Exception("Message in this form can have a maximum of 255 frame data bytes.");

            //Frame data length
            bytes = bytes.Append((byte)FrameData.Count)
                         .Concat(FrameData);
        }
        else
            bytes = bytes.Append((byte)0); // 0 length data

        return bytes.ToArray();
    }
}
