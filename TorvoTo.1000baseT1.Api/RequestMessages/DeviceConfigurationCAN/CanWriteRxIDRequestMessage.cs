/*
 * Sends the receive CAN ID as four BitConverter bytes of the ID masked to standard or extended
 * width, with flags OR-ed into the last byte: 0x80 for an extended ID, 0x40 for a CAN FD frame.
 */
using TorvoTo._1000baseT1.Api.Connection.Ports;
using System;
using System.Text;

namespace TorvoTo._1000baseT1.Api.RequestMessages.DeviceConfigurationCAN
{
    public class CanWriteRxIDRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.CanWriteRxID;
        public bool ExtendedIDUsed { get; set; }
        public bool CanFDFrameUsed { get; set; }

        public uint CanRxID { get; set; }

        public const byte cExtIDBit = 0x7;
        public const byte cFDFBit = 0x6;

        protected override byte[] GetBytes()
        {
            uint mask = ExtendedIDUsed ? CAN.cExtendedIDMask : CAN.cIDMask;
            var bytes = BitConverter.GetBytes(CanRxID & mask);

            // The ref local edits the array element in place, so the flags land directly in the
            // returned bytes.
            ref byte constructedByte = ref bytes[3];

            if (ExtendedIDUsed)
                constructedByte |= 1 << cExtIDBit;

            if (CanFDFrameUsed)
                constructedByte |= 1 << cFDFBit;

            return bytes;
        }
    }
}
