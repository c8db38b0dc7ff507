/*
 * Builds the payload for sending one CAN frame: a channel byte, a flag byte, the identifier, a
 * length byte and the data. An extended ID is written as four bytes and a standard ID as two, both
 * in BitConverter's byte order, which is little-endian on common .NET platforms. Example: a
 * standard ID with three data bytes gives 2 + 2 + 1 + 3 = 8 bytes; an extended ID with null
 * FrameData gives 2 + 4 + 1 = 7.
 */
using TorvoTo._1000baseT1.Api.Connection.Ports;
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TorvoTo._1000baseT1.Api.RequestMessages.CANCommunicationControl
{
    public class CanSendMessageRequestMessage : CanChannelIDRequestMessage
    {
        public override MessageID ID => MessageID.CanSendMessage;
        public bool FDF { get; set; } //Frame Data Format
        public bool ESI { get; set; } //Error Source Indicator
        public bool BRS { get; set; } //BitRate Switch
        public bool RTR { get; set; } //RTR (Remote Transmission Request: if RTR is set the Frame Data shall not be set)
        public bool ExtendedIDUsed { get; set; }
        public uint CanID { get; set; }
        public List<byte> FrameData { get; set; }

        //BYTE 1
        private const byte cCanChannelIDMask = 0b00000011;

        //Byte 2
        public const byte cFDFBit = 0x4;
        public const byte cESIBit = 0x3;
        public const byte cBRSBit = 0x2;
        public const byte cRTRBit = 0x1;
        public const byte cExtendedIDBit = 0x0;

        /// <summary>
        /// The result is assembled lazily with Concat and Append and materialized once by ToArray
        /// at the end.
        /// </summary>
        protected override byte[] GetBytes()
        {
            byte header = 0;
            header |= ((byte)CanChannelID).ShiftWithMask(cCanChannelIDMask);

            byte modifier = 0;

            // The flags fill bits 4 down to 0 of the modifier byte: FDF 0x10, ESI 0x08, BRS 0x04,
            // RTR 0x02, extended ID 0x01.
            if (FDF)
                modifier |= 1 << cFDFBit;
               
            
            if (ESI)
                modifier |= 1 << cESIBit;
               
            
            if (BRS)
                modifier |= 1 << cBRSBit;
               
            
            if (RTR)
                modifier |= 1 << cRTRBit;
                    
            
            if (ExtendedIDUsed)
                modifier |= 1 << cExtendedIDBit; //Extended ID
                

            //Write ID into data stream then
            byte[] canIdBytes = ExtendedIDUsed ? BitConverter.GetBytes(CanID & CAN.cExtendedIDMask) : BitConverter.GetBytes((ushort)(CanID & CAN.cIDMask));

            // The ID bytes follow the header and modifier; whether the ID takes two or four bytes
            // depends on ExtendedIDUsed.
            var bytes = new byte[] { header, modifier }.Concat(canIdBytes);

            //Transmit data stream                   
            if (FrameData != null)
            {
                // The count must fit in the one-byte length field, so more than 255 data bytes
                // throws before anything is built.
                if (FrameData.Count > byte.MaxValue)
                    throw new Exception("Frame data length is too big");

                bytes = bytes.Append((byte)FrameData.Count)    //DLC
                    .Concat(FrameData);
            }
            else
            {
                // With no FrameData, only a zero length byte follows the ID.
                bytes = bytes.Append((byte)0);    //DLC
            }

            return bytes.ToArray();
        }
    }
}
