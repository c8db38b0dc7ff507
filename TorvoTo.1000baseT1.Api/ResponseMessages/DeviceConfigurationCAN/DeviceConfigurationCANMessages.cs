/*
 * Decodes the configured CAN receive and transmit IDs from an exactly four-byte reply. The top
 * bits of Data[3] are flags, and the remaining bits with the first three bytes form the ID.
 */
using TorvoTo._1000baseT1.Api.Utils;
using System;
using System.Linq;

namespace TorvoTo._1000baseT1.Api.ResponseMessages.DeviceConfigurationCAN
{
    public class CanReadRxIDResponseMessage : ResponseMessage
    {
        private const byte cCanIDMSBMask = 31;

        public bool ExtendedIDUsed { get; set; }
        public bool CanFDFrameUsed { get; set; }
        public uint CanRxID { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(4);

            var dataLengthMSB = Data[3];

            ExtendedIDUsed = dataLengthMSB.GetBit(7);
            CanFDFrameUsed = dataLengthMSB.GetBit(6);
            // Masking Data[3] with 31 keeps bits 0 to 4, so the ID has at most 29 bits.
            // BitConverter then reads the four bytes with Data[0] lowest on little-endian
            // hardware; for example, 00 01 00 E0 sets all flag bits and gives ID 0x100.
            var idData = Data.Take(3).Append(Data[3].GetMaskedData(cCanIDMSBMask)).ToArray();
            CanRxID = BitConverter.ToUInt32(idData);
        }
    }

    public class CanReadTxIDResponseMessage : ResponseMessage
    {
        private const byte cCanIDMSBMask = 31;

        public bool ExtendedIDUsed { get; set; }
        public bool CanFDFrameUsed { get; set; }
        public bool BitRateSwitch { get; private set; }

        public uint CanTxID { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(4);

            var dataLengthMSB = Data[3];

            ExtendedIDUsed = dataLengthMSB.GetBit(7);
            CanFDFrameUsed = dataLengthMSB.GetBit(6);
            // Only the TX reply reads bit 5, as the bit-rate-switch flag.
            BitRateSwitch = dataLengthMSB.GetBit(5);
            var idData = Data.Take(3).Append(Data[3].GetMaskedData(cCanIDMSBMask)).ToArray();
            CanTxID = BitConverter.ToUInt32(idData);
        }
    }
}
