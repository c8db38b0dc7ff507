/*
 * Turns an exactly two-byte reply into one 16-bit register value, using BitConverter's machine
 * byte order.
 */
namespace TorvoTo._1000baseT1.Api.ResponseMessages;

public class ReadT1000RegisterResponseMessage : ResponseMessage
{
    public ushort T1000RegisterValue { get; private set; }

    protected override void ExtractValues()
    {
        CheckDataLength(2);

        T1000RegisterValue = BitConverter.ToUInt16(Data);
    }
}
