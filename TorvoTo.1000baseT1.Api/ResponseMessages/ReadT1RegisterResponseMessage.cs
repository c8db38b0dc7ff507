/*
 * Reads a two-byte reply as one ushort register value, and any other length throws DataException.
 */
namespace TorvoTo._1000baseT1.Api.ResponseMessages;

public class ReadT1RegisterResponseMessage : ResponseMessage
{
    public ushort T1RegisterValue { get; private set; }

    protected override void ExtractValues()
    {
        CheckDataLength(2);

        T1RegisterValue = BitConverter.ToUInt16(Data);
    }
}
