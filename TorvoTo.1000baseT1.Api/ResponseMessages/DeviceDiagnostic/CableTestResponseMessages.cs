/*
 * Decodes the diagnostic replies: cable tests, cable and signal quality indicators, link status
 * bits and raw register values. Each parser checks the payload length, then either slices bits
 * with GetMaskedData and GetBit or reads 16-bit values with BitConverter in platform byte order.
 * None calls a base ExtractValues, so fields start at Data[0].
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;
using System;
using System.Linq;

namespace TorvoTo._1000baseT1.Api.ResponseMessages.DeviceDiagnostic
{
    public class DoCableTestT1000ResponseMessage : ResponseMessage
    {
        /// <summary>
        /// The four masks split Data[0] into two-bit fields: pair A in bits 1–0 through pair D in
        /// bits 7–6.
        /// </summary>
        public const byte cPairAMask = 3;
        public const byte cPairBMask = 12;
        public const byte cPairCMask = 48;
        public const byte cPairDMask = 192;

        public CableTestResult CableTestResultPairA { get; private set; }
        public CableTestResult CableTestResultPairB { get; private set; }
        public CableTestResult CableTestResultPairC { get; private set; }
        public CableTestResult CableTestResultPairD { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(1);
            CableTestResultPairA = (CableTestResult)Data[0].GetMaskedData(cPairAMask);
            CableTestResultPairB = (CableTestResult)Data[0].GetMaskedData(cPairBMask);
            CableTestResultPairC = (CableTestResult)Data[0].GetMaskedData(cPairCMask);
            CableTestResultPairD = (CableTestResult)Data[0].GetMaskedData(cPairDMask);
        }
    }

    public class DoCableTestT1ResponseMessage : ResponseMessage
    {
        public const byte cT1CableTestResultMask = 3;
        public const byte cDistanceToFaultLSBMask = 252;

        public CableTestResult T1CableTestResult { get; private set; }
        public ushort DistanceToFault { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(2);

            T1CableTestResult = (CableTestResult)Data[0].GetMaskedData(cT1CableTestResultMask);

            // The distance is decoded only when the result is not Ok; after an Ok result,
            // DistanceToFault stays 0.
            if (T1CableTestResult != CableTestResult.Ok)
            {
                // The low byte joins the low two bits of Data[1], moved up to bits 6 and 7, with
                // Data[0] masked by 252. The high byte is Data[1] masked by 252. The pair is then
                // read low byte first on little-endian hardware.
                var msb = Data[1].GetMaskedData(cDistanceToFaultLSBMask);
                var lsb = (byte)(((Data[1] & 0x03) << 6) | Data[0].GetMaskedData(cDistanceToFaultLSBMask));
                DistanceToFault = BitConverter.ToUInt16(new[] { lsb, msb });
            }
        }
    }

    public class ReadCableQualityIndicatorResponseMessage : ResponseMessage
    {
        public short InsertionLoss { get; private set; }
        public short ReturnLoss { get; private set; }
        /// <summary>
        /// Computed from Data on every access, not in ExtractValues. It is true when every byte is
        /// 0xFF, in which case both losses read as -1 (0xFFFF as Int16). An empty Data also yields
        /// true, since All holds on an empty sequence.
        /// </summary>
        public bool MeasurementFailed => Data.All(x => x == 0xff);

        protected override void ExtractValues()
        {
            CheckDataLength(4);
            InsertionLoss = BitConverter.ToInt16(Data, 0);
            ReturnLoss = BitConverter.ToInt16(Data, 2);
        }
    }

    public class ReadSignalQualityIndicatorResponseMessage : ResponseMessage
    {
        private const byte cSignalQualityMask = 15;

        public byte SignalQuality { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(1);
            // Mask 15 keeps the low nibble, so SignalQuality ranges from 0 to 15.
            SignalQuality = Data[0].GetMaskedData(cSignalQualityMask);
        }
    }

    public class ReadStatusResponseMessage : ResponseMessage
    {
        private const byte cT1LegacyModeBit = 7;
        private const byte cT1PacketGeneratorBit = 6;
        private const byte cT1MasterSlaveBit = 5;
        private const byte cT1PolarityBit = 4;
        private const byte cT1AutoNegotiationDoneBit = 3;
        private const byte cT1AutoNegotiationBit = 2;
        private const byte cT1_1000LinkUpBit = 1;
        private const byte cT1_100LinkUpBit = 0;

        private const byte cTMasterSlaveBit = 2;
        private const byte cTLinkUpBit = 1;
        private const byte cTX100LinkUpBit = 0;

        public bool T1LegacyMode { get; private set; }
        public bool T1PacketGeneratorEnabled { get; private set; }
        public bool T1IsMaster { get; private set; }
        public bool T1InversedPolarity { get; private set; }
        public bool T1AutoNegotiationDone { get; private set; }
        public bool T1AutoNegotiationEnabled { get; private set; }
        public bool T1_1000LinkUp { get; private set; }
        public bool T1_100LinkUp { get; private set; }
        public bool TIsMaster { get; private set; }
        public bool TLinkUp { get; private set; }
        public bool TX100LinkUp { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(2);

            // Data[0] carries eight T1 status bits, one per constant above. Data[1] uses only bits
            // 0 to 2, and its other bits are ignored.
            byte data0 = Data[0];
            T1LegacyMode = data0.GetBit(cT1LegacyModeBit);
            T1PacketGeneratorEnabled = data0.GetBit(cT1PacketGeneratorBit);
            T1IsMaster = data0.GetBit(cT1MasterSlaveBit);
            T1InversedPolarity = data0.GetBit(cT1PolarityBit);
            T1AutoNegotiationDone = data0.GetBit(cT1AutoNegotiationDoneBit);
            T1AutoNegotiationEnabled = data0.GetBit(cT1AutoNegotiationBit);
            T1_1000LinkUp = data0.GetBit(cT1_1000LinkUpBit);
            T1_100LinkUp = data0.GetBit(cT1_100LinkUpBit);

            byte data1 = Data[1];
            TIsMaster = data1.GetBit(cTMasterSlaveBit);
            TLinkUp = data1.GetBit(cTLinkUpBit);
            TX100LinkUp = data1.GetBit(cTX100LinkUpBit);
        }
    }

    public class ReadT1RegisterResponseMessage : ResponseMessage
    {
        public ushort T1RegisterValue { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(2);
            // With the length fixed at two, ToUInt16 reads the whole payload, Data[0] as the low
            // byte on little-endian hardware; for example, 34 12 gives 0x1234.
            T1RegisterValue = BitConverter.ToUInt16(Data);
        }
    }

    public class ReadT1000RegisterResponseMessage : ResponseMessage
    {
        public ushort T1000RegisterValue { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(2);
            T1000RegisterValue = BitConverter.ToUInt16(Data);
        }
    }
}
