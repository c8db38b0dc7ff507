/*
 * Builds the nine-byte payload that sets CAN bit timing directly in time quanta for the
 * arbitration and data phases. The first two bytes repeat the save/channel and
 * protocol/auto-start/silent layout of the channel configuration request, using literal bit
 * positions. Every timing value is sent as value minus one, and some are then passed through
 * ShiftWithMask with a mask.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;
using System;
using System.Text;

namespace TorvoTo._1000baseT1.Api.RequestMessages.CANCommunicationControl
{
    public class CanWriteConfigTimeQuantaRequestMessage : CanChannelIDRequestMessage
    {
        public override MessageID ID => MessageID.CanWriteConfigTimeQuanta;

        public bool Save { get; set; }
        public CanProtocolType Protocol { get; set; } //Byte 1 (MSB)
        public bool AutoStart { get; set; }
        public bool SilentMode { get; set; }
        public byte ArbitrationSJW { get; set; }
        public ushort ArbitrationTimeSegment1 { get; set; }
        public byte ArbitrationTimeSegment2 { get; set; }
        public ushort ArbitrationPrescaler { get; set; }
        public byte DataSJW { get; set; }
        public byte DataTimeSegment1 { get; set; }
        public byte DataTimeSegment2 { get; set; }
        public byte DataPrescaler { get; set; }

        //Byte: 3, 5
        public const byte cArbitrationTimeSegment2Mask = 0b01111111;
        //Byte: 6
        public const byte cDataTimeSegment1Mask = 0b00011111;
        //Byte: 7
        public const byte cDataSJWMask = 0b11110000;
        public const byte cDataTimeSegment2Mask = 0b00001111;
        //Byte: 8
        public const byte cDataPrescalerMask = 0b00011111;

        /// <summary>
        /// The arbitration segment 1 and prescaler are ushort values, yet only the low byte of
        /// (value − 1) is taken, so 1..256 map to 0x00..0xFF. Example: ArbitrationTimeSegment1 =
        /// 100 is sent as 0x63. The byte-typed values wrap to 0xFF when 0 is given, before masking.
        /// </summary>
        protected override byte[] GetBytes()
        {
            //Byte: 0
            byte saveByte = 0;
            if (Save)
                saveByte |= 1 << 7;
            saveByte |= ((byte)CanChannelID).ShiftWithMask(0b00000011);

            //Byte: 1
            byte mode = 0;
            mode |= ((byte)Protocol).ShiftWithMask(0b11000000);    //Protocol
            if (AutoStart)
                mode |= 1 << 5;
            if (SilentMode)
                mode |= 1 << 4;

            //Byte: 2
            byte timeSegment1Arbitration = BitConverter.GetBytes(ArbitrationTimeSegment1 - 1)[0];

            //Byte: 3
            byte timeSegment2Arbitration = ((byte)(ArbitrationTimeSegment2 - 1)).ShiftWithMask(cArbitrationTimeSegment2Mask);

            //Byte: 4
            byte prescalerArbitration = BitConverter.GetBytes(ArbitrationPrescaler - 1)[0];

            //Byte: 5
            byte sjwArbitration = 0;
            // The SJW reuses the 7-bit mask of the arbitration segment 2 byte.
            sjwArbitration |= ((byte)(ArbitrationSJW - 1)).ShiftWithMask(cArbitrationTimeSegment2Mask);

            //Byte: 6
            byte timeSegment1Data = 0;
            timeSegment1Data |= ((byte)(DataTimeSegment1 - 1)).ShiftWithMask(cDataTimeSegment1Mask);

            //Byte: 7
            byte sjwAndTimeSegment2Data = 0;
            // The data SJW goes to the high nibble and the data segment 2 to the low nibble of the
            // same byte.
            sjwAndTimeSegment2Data |= ((byte)(DataSJW - 1)).ShiftWithMask(cDataSJWMask);
            sjwAndTimeSegment2Data |= ((byte)(DataTimeSegment2 - 1)).ShiftWithMask(cDataTimeSegment2Mask);

            //Byte: 8
            byte prescalerData = 0;
            prescalerData |= ((byte)(DataPrescaler - 1)).ShiftWithMask(cDataPrescalerMask);

            return new byte[] { saveByte, mode, timeSegment1Arbitration, timeSegment2Arbitration, prescalerArbitration,
                sjwArbitration, timeSegment1Data, sjwAndTimeSegment2Data, prescalerData };
        }
    }
}
