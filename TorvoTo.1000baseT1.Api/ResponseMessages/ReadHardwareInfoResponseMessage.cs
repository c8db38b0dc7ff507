using System;
using System.Linq;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class ReadHardwareInfoResponseMessage : ResponseMessage
    {
        /// <summary>
        /// Gets the hardware number of the interface card.
        /// </summary>
        public string HardwareNumber { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(6);

            // Bytes are written last-first as two hex digits each. For example, 01 02 03 04 05 06
            // becomes "060504030201".
            HardwareNumber = string.Concat(Data.Reverse().Select(x => $"{x:X2}"));
        }
    }
}
