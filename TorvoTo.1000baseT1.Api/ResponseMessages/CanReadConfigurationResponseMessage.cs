/*
 * Decodes a CAN channel configuration from a response: byte 0 is the channel, bytes 1–12 pack
 * protocol, mode flags and bit-timing fields, each cut out with GetMaskedData and either mapped to
 * an enum through ConvertFromProtocolValue or stored plus one.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class CanReadConfigurationResponseMessage : CanChannelIDResponseMessage
    {
        public CanProtocolType           Protocol                 { get; private set; }
        public bool                      AutoStart                { get; private set; }
        public bool                      SilentMode               { get; private set; }
        public SamplePoint               ArbitrationSamplePoint   { get; private set; }
        public CanArbitrationBaudRate    ArbitrationBaudRate      { get; private set; }
        public byte                      ArbitrationSJW           { get; private set; }
        public ushort                    ArbitrationTimeSegment1  { get; private set; }
        public byte                      ArbitrationTimeSegment2  { get; private set; }
        public ushort                    ArbitrationPrescaler     { get; private set; }
        public SamplePoint               DataSamplePoint          { get; private set; }
        public CanDataBaudRate           DataBaudRate             { get; private set; }
        public byte                      DataSJW                  { get; private set; }
        public byte                      DataTimeSegment1         { get; private set; }
        public byte                      DataTimeSegment2         { get; private set; }
        public byte                      DataPrescaler            { get; private set; }
        public bool                      TXEcho                   { get; private set; }
        public bool                      RXEcho                   { get; private set; }
        protected override void ExtractValues()
        {
            base.ExtractValues();
            CheckDataLength(13);
            // Mode byte layout: bits 7–6 protocol, bit 5 auto start, bit 4 silent mode, bits 3–0
            // arbitration sample point code.
            var mode = Data[1];
            Protocol = (CanProtocolType) mode.GetMaskedData(0xC0);
            AutoStart = mode.GetBit(5);
            SilentMode = mode.GetBit(4);
            // Codes with no matching ProtocolValue attribute fall back to the enum's default value
            // rather than throwing.
            ArbitrationSamplePoint = mode.GetMaskedData(0x0F).ConvertFromProtocolValue<SamplePoint>();
            ArbitrationBaudRate = Data[2].GetMaskedData(0x07).ConvertFromProtocolValue<CanArbitrationBaudRate>();
            // Timing fields are stored minus one; e.g. Data[3] = 0x83 masks to 3 and yields an SJW
            // of 4.
            ArbitrationSJW = (byte)(Data[3].GetMaskedData(0x7F) + 1);
            // A full byte plus one reaches 256, which is why segment 1 and the prescaler are
            // ushort.
            ArbitrationTimeSegment1 = (ushort)(Data[4] + 1);
            ArbitrationTimeSegment2 = (byte)(Data[5].GetMaskedData(0x7F) + 1);
            ArbitrationPrescaler = (ushort)(Data[6] + 1);
            DataSamplePoint = Data[8].GetMaskedData(0x0F).ConvertFromProtocolValue<SamplePoint>();
            // Byte 7 is shared: bits 6–4 hold the data baud-rate code and bits 3–0 the data SJW;
            // e.g. 0x23 gives code 2 and SJW 4.
            DataBaudRate = Data[7].GetMaskedData(0x70).ConvertFromProtocolValue<CanDataBaudRate>();
            DataSJW = (byte)(Data[7].GetMaskedData(0x0F) + 1);
            DataTimeSegment1 = (byte)(Data[9].GetMaskedData(0x1F) + 1);
            DataTimeSegment2 = (byte)(Data[10].GetMaskedData(0x0F) + 1);
            DataPrescaler = (byte)(Data[11].GetMaskedData(0x1F) + 1);
            var echo = Data[12];
            // Byte 12 carries the echo flags in its two lowest bits.
            TXEcho = echo.GetBit(1);
            RXEcho = echo.GetBit(0);
        }
    }
}
