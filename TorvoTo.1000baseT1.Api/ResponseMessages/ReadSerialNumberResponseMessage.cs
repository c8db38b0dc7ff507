using System.Linq;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class ReadSerialNumberResponseMessage : ResponseMessage
    {
        /// <summary>
        /// Gets the serial number of the interface card.
        /// </summary>
        public string SerialNumber { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(4);

            // Bytes are written last-first as hex. For example, 01 02 03 04 becomes "04030201".
            SerialNumber = string.Concat(Data.Reverse().Select(x => $"{x:X2}"));
        }
    }
}
