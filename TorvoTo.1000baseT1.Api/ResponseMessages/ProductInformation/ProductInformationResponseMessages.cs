/*
 * Formats product identification replies: hardware and serial numbers become hex strings, and the
 * software reply gives major and minor bytes.
 */
using System.Linq;

namespace TorvoTo._1000baseT1.Api.ResponseMessages.ProductInformation
{
    public class ReadHardwareInfoResponseMessage : ResponseMessage
    {
        public string HardwareNumber { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(6);
            // Bytes are reversed before formatting, so the last byte prints first: 01 02 03 04 05
            // 06 gives "060504030201".
            HardwareNumber = string.Concat(Data.Reverse().Select(x => $"{x:X2}"));
        }
    }

    public class ReadSerialNumberResponseMessage : ResponseMessage
    {
        public string SerialNumber { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(4);
            SerialNumber = string.Concat(Data.Reverse().Select(x => $"{x:X2}"));
        }
    }

    public class ReadSoftwareInfoResponseMessage : ResponseMessage
    {
        public byte Major { get; private set; }
        public byte Minor { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(2);
            // The major number is the second byte and the minor number the first.
            Major = Data[1];
            Minor = Data[0];
        }
    }
}
