/*
 * Parses the CAN channel responses that carry more than a status: error frames, timestamps, the
 * channel's bit-timing configuration, and received or transmitted frames. Each class first runs
 * the base ExtractValues, then reads its own fields from Data starting at index 1, checking the
 * length before it indexes. Multi-byte numbers are read with BitConverter, so they follow the
 * platform byte order (little-endian on common hardware). Device timestamps come out in two forms:
 * a DateTime built from the raw 64-bit count divided by ten, and a raw ulong.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;
using System;
using System.Linq;

namespace TorvoTo._1000baseT1.Api.ResponseMessages.CANCommunicationControl
{
    public class CanErrorFrameResponseMessage : CanChannelIDResponseMessage
    {
        public CanFrameErrorType FrameErrorType { get; private set; }
        public DateTime Timestamp { get; private set; }

        protected override void ExtractValues()
        {
            base.ExtractValues();

            CheckDataLength(10);

            FrameErrorType = (CanFrameErrorType)Data[1];
            // DateTime ticks are 100 ns, so dividing by ten treats the raw count as 10 ns units.
            // For example, a raw 10,000,000 becomes 1,000,000 ticks, or 0.1 s after 1 January of
            // year 1. A negative raw value makes the constructor throw.
            Timestamp = new DateTime(BitConverter.ToInt64(Data, 2) / 10);
        }
    }

    public class CanGetTimestampResponseMessage : CanChannelIDResponseMessage
    {
        public ulong Timestamp { get; private set; }

        protected override void ExtractValues()
        {
            base.ExtractValues();

            CheckDataLength(9);

            Timestamp = BitConverter.ToUInt64(Data, 1);
        }
    }

    public class CanReadConfigurationResponseMessage : CanChannelIDResponseMessage
    {
        public CanProtocolType Protocol { get; private set; }

        public bool AutoStart { get; private set; }
        public bool SilentMode { get; private set; }
        public SamplePoint ArbitrationSamplePoint { get; private set; }
        public CanArbitrationBaudRate ArbitrationBaudRate { get; private set; }
        public byte ArbitrationSJW { get; private set; }
        public ushort ArbitrationTimeSegment1 { get; private set; }
        public byte ArbitrationTimeSegment2 { get; private set; }
        public ushort ArbitrationPrescaler { get; private set; }

        public SamplePoint DataSamplePoint { get; private set; }
        public CanDataBaudRate DataBaudRate { get; private set; }
        public byte DataSJW { get; private set; }
        public byte DataTimeSegment1 { get; private set; }
        public byte DataTimeSegment2 { get; private set; }
        public byte DataPrescaler { get; private set; }

        public bool TXEcho { get; private set; }
        public bool RXEcho { get; private set; }

        protected override void ExtractValues()
        {
            base.ExtractValues();

            CheckDataLength(13);

            // Data[1] packs the protocol (mask 192, bits 7 and 6), the auto-start and silent-mode
            // flags, and the arbitration sample point (mask 15, bits 0 to 3).
            var protocolAutoStartSilentMode = Data[1];

            Protocol = (CanProtocolType)protocolAutoStartSilentMode.GetMaskedData(192);
            AutoStart = protocolAutoStartSilentMode.GetBit(5);
            SilentMode = protocolAutoStartSilentMode.GetBit(4);

            ArbitrationSamplePoint = protocolAutoStartSilentMode.GetMaskedData(15).ConvertFromProtocolValue<SamplePoint>();

            ArbitrationBaudRate = Data[2].GetMaskedData(7).ConvertFromProtocolValue<CanArbitrationBaudRate>();

            // Timing fields are stored one less than their value, so each adds one. A mask of 127
            // gives 1 to 128, and an unmasked byte gives 1 to 256; 255 + 1 does not fit a byte,
            // hence ushort for segment 1 and the prescaler.
            ArbitrationSJW = (byte)(Data[3].GetMaskedData(127) + 1);
            ArbitrationTimeSegment1 = (ushort)(Data[4] + 1);
            ArbitrationTimeSegment2 = (byte)(Data[5].GetMaskedData(127) + 1);
            ArbitrationPrescaler = (ushort)(Data[6] + 1);

            // Data[8] holds the data sample point, while Data[7] packs both the data baud rate
            // (mask 112) and the SJW (mask 15).
            DataSamplePoint = Data[8].GetMaskedData(15).ConvertFromProtocolValue<SamplePoint>();

            DataBaudRate = Data[7].GetMaskedData(112).ConvertFromProtocolValue<CanDataBaudRate>();

            DataSJW = (byte)(Data[7].GetMaskedData(15) + 1);
            DataTimeSegment1 = (byte)(Data[9].GetMaskedData(31) + 1);
            DataTimeSegment2 = (byte)(Data[10].GetMaskedData(15) + 1);
            DataPrescaler = (byte)(Data[11].GetMaskedData(31) + 1);

            var echoConfig = Data[12];
            TXEcho = echoConfig.GetBit(1);
            RXEcho = echoConfig.GetBit(0);
        }
    }

    public class CanReceivedMessageResponseMessage : CanChannelIDResponseMessage
    {
        public Direction Direction { get; private set; }

        public bool FDF { get; private set; }
        public bool ESI { get; private set; }
        public bool BRS { get; private set; }
        public bool RTR { get; private set; }
        public bool ExtendedIDUsed { get; private set; }
        public DateTime Timestamp { get; private set; }
        public uint CanID { get; private set; }
        public byte DLC { get; private set; }

        public byte[] FrameData { get; private set; }

        protected override void ExtractValues()
        {
            base.ExtractValues();

            // One class serves both directions. Only MessageID.CanReceivedMessage maps to Rx; any
            // other ID reaching this parser is taken as Tx.
            Direction = ID == MessageID.CanReceivedMessage ? Direction.Rx : Direction.Tx;

            // Lengths are checked in stages so each read is guarded: 2 bytes before the flags
            // byte, 10 before the timestamp, then a minimum that depends on the ID size, and
            // finally the exact total.
            CheckDataLengthAtLeast(2);

            var canFrameInfo1 = Data[1];

            FDF = canFrameInfo1.GetBit(4);
            ESI = canFrameInfo1.GetBit(3);
            BRS = canFrameInfo1.GetBit(2);
            RTR = canFrameInfo1.GetBit(1);
            ExtendedIDUsed = canFrameInfo1.GetBit(0);

            CheckDataLengthAtLeast(10);

            Timestamp = new DateTime(BitConverter.ToInt64(Data, 2) / 10);

            int dlcPosition;
            // An extended ID is 32 bits at indexes 10 to 13, with the DLC at 14. A standard ID is
            // 16 bits at 10 to 11, with the DLC at 12.
            if (ExtendedIDUsed)
            {
                CheckDataLengthAtLeast(15);
                CanID = BitConverter.ToUInt32(Data, 10);
                dlcPosition = 14;
            }
            else
            {
                CheckDataLengthAtLeast(13);
                CanID = BitConverter.ToUInt16(Data, 10);
                dlcPosition = 12;
            }

            DLC = Data[dlcPosition];

            // DLC is taken as the payload byte count, and the payload must end the message
            // exactly. With a standard ID and DLC 8, the total is 12 + 1 + 8 = 21 bytes, and
            // FrameData takes the 8 bytes from index 13.
            CheckDataLength(dlcPosition + 1 + DLC);

            FrameData = Data.Skip(dlcPosition + 1).ToArray();
        }
    }
}
