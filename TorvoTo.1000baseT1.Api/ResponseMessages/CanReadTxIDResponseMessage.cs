/*
 * Decodes a transmit CAN ID the same way as the receive ID, plus a bit-rate-switch flag in bit 5
 * of byte 3.
 */
using TorvoTo._1000baseT1.Api.Utils;
using System;
using System.Linq;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class CanReadTxIDResponseMessage : ResponseMessage
    {
        public bool ExtendedIDUsed { get; private set; }
        public bool CanFDFrameUsed { get; private set; }
        public bool BitRateSwitch { get; private set; }
        public uint CanTxID { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(4);
            var idType = Data[3];
            ExtendedIDUsed = idType.GetBit(7);
            CanFDFrameUsed = idType.GetBit(6);
            BitRateSwitch = idType.GetBit(5);
            // Masking with 0x1F drops the three flag bits, so the ID holds at most 29 bits.
            var bytes = Data.Take(3).Append(idType.GetMaskedData(0x1F)).ToArray();
            CanTxID = BitConverter.ToUInt32(bytes);
        }
    }
}
