using System;
using System.Text;

namespace TorvoTo._1000baseT1.Api.RequestMessages.DeviceConfigurationCAN
{
    public class CanWriteTxIDRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.CanWriteTxID;

        public bool ExtendedIDUsed { get; set; }
        public bool CanFDFrameUsed { get; set; }
        public bool BitRateSwitch { get; set; }

        public uint CanTxID { get; set; }

        public const byte cExtIDBit = 0x7;
        public const byte cFDFBit = 0x6;
        public const byte cBRSBit = 0x5;

        protected override byte[] GetBytes()
        {
            uint mask = ExtendedIDUsed ? 0b00011111_11111111_11111111_11111111u : 0b00000111_11111111u;
            var response = BitConverter.GetBytes(CanTxID & mask);

            ref byte constructedByte = ref response[3];

            if (ExtendedIDUsed)
                constructedByte |= 1 << cExtIDBit;

            if (CanFDFrameUsed)
                constructedByte |= 1 << cFDFBit;

            if (BitRateSwitch)
                constructedByte |= 1 << cBRSBit;

            return response;
        }
    }
}
