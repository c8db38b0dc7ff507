using System;
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class DoCableTestT1ResponseMessage : ResponseMessage
    {
        public const byte cT1CableTestResultMask = 0x03;
        public const byte cDistanceToFaultLSBMask = 0xfc;

        /// <summary>
        /// Result from the T1 standard cable test.
        /// </summary>
        public CableTestResult T1CableTestResult { get; private set; }

        /// <summary>
        /// Distance to fault in cm. Only valid if T1CableTestResult is not CableTestResult.Pass
        /// </summary>
        public ushort DistanceToFault { get; private set; }

        protected override void ExtractValues()
        {
            CheckDataLength(2);
            T1CableTestResult = (CableTestResult)Data[0].GetMaskedData(cT1CableTestResultMask);
            // The distance is decoded only for a non-Ok result, and is otherwise 0.
            if (T1CableTestResult != CableTestResult.Ok)
            {
                byte distanceToFaultMSB = Data[1].GetMaskedData(cDistanceToFaultLSBMask); // MSB and LSB == 0 has no Mask since the value equals 0
                // Data[1] bits 0-1 become bits 6-7 and Data[0] bits 2-7 become bits 0-5. For
                // example, Data[0]=0x0D and Data[1]=0x05 give 0x0143, which is 323.
                byte distanceToFaultLSB = (byte)(((Data[1] & 0x03) << 6) | Data[0].GetMaskedData(cDistanceToFaultLSBMask));
                DistanceToFault = BitConverter.ToUInt16(new byte[] { distanceToFaultLSB, distanceToFaultMSB });
            }
        }
    }
}
