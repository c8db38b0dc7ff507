/*
 * Same layout as the receive-ID request, for the transmit ID: four BitConverter bytes of the
 * masked ID, with 0x80 for an extended ID, 0x40 for CAN FD and 0x20 for bit-rate switch OR-ed into
 * the last byte through a ref local.
 */
using TorvoTo._1000baseT1.Api.Connection.Ports;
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
            uint mask = ExtendedIDUsed ? CAN.cExtendedIDMask : CAN.cIDMask;
            var bytes = BitConverter.GetBytes(CanTxID & mask);

            ref byte constructedByte = ref bytes[3];

            if (ExtendedIDUsed)
                constructedByte |= 1 << cExtIDBit;

            if (CanFDFrameUsed)
                constructedByte |= 1 << cFDFBit;

            if (BitRateSwitch)
                constructedByte |= 1 << cBRSBit;

            return bytes;
        }
    }
}
