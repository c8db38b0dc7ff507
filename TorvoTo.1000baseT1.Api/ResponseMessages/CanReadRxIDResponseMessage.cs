/*
 * Decodes a receive CAN ID: byte 3 carries extended-ID and FD flags in bits 7–6, and its low five
 * bits join bytes 0–2 as the ID.
 */
using TorvoTo._1000baseT1.Api.Utils;
using System;
using System.Linq;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class CanReadRxIDResponseMessage : ResponseMessage
    {
        public bool ExtendedIDUsed { get; private set; }
        public bool CanFDFrameUsed { get; private set; }
        public uint CanRxID { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(4);
            var idType = Data[3];
            ExtendedIDUsed = idType.GetBit(7);
            CanFDFrameUsed = idType.GetBit(6);
            // E.g. 01 02 03 85 gives ID 0x05030201 on a little-endian machine, with the
            // extended-ID flag set.
            var bytes = Data.Take(3).Append(idType.GetMaskedData(0x1F)).ToArray();
            CanRxID = BitConverter.ToUInt32(bytes);
        }
    }
}
