/*
 * Reads the signal quality from the first payload byte, after a length check, keeping only the
 * bits that mask 0xF selects.
 */
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class ReadSignalQualityIndicatorResponseMessage : ResponseMessage
    {
        /// <summary>
        /// Signal quality measured by the device.
        /// </summary>
        public byte SignalQuality { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(1);
            SignalQuality = Data[0].GetMaskedData(0xF);
        }
    }
}
