using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    /// <summary>
    /// Decodes a one-byte cable test reply. Each of the four pairs has its own 2-bit field: pair A
    /// in bits 0-1, pair D in bits 6-7.
    /// </summary>
    public class DoCableTestT1000ResponseMessage : ResponseMessage
    {
        public const byte cPairAMask = 0x03;
        public const byte cPairBMask = 0x0c;
        public const byte cPairCMask = 0x30;
        public const byte cPairDMask = 0xc0;

        /// <summary>
        /// Result from the cable test on pair A.
        /// </summary>
        public CableTestResult CableTestResultPairA { get; private set; }

        /// <summary>
        /// Result from the cable test on pair B.
        /// </summary>
        public CableTestResult CableTestResultPairB { get; private set; }

        /// <summary>
        /// Result from the cable test on pair C.
        /// </summary>
        public CableTestResult CableTestResultPairC { get; private set; }

        /// <summary>
        /// Result from the cable test on pair D.
        /// </summary>
        public CableTestResult CableTestResultPairD { get; private set; }

        protected override void ExtractValues()
        {
            // Only the first byte is read. The masks below must stay disjoint and cover the whole
            // byte.
            CheckDataLength(1);
            // Each result comes from the same byte, so the order of these assignments does not
            // matter.
            CableTestResultPairA = (CableTestResult)Data[0].GetMaskedData(cPairAMask);
            CableTestResultPairB = (CableTestResult)Data[0].GetMaskedData(cPairBMask);
            CableTestResultPairC = (CableTestResult)Data[0].GetMaskedData(cPairCMask);
            CableTestResultPairD = (CableTestResult)Data[0].GetMaskedData(cPairDMask);
        }
    }
}
