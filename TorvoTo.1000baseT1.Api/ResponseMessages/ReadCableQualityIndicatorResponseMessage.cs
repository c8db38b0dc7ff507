using System;
using System.Linq;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class ReadCableQualityIndicatorResponseMessage : ResponseMessage
    {
        /// <summary>
        /// Insertation loss registered by the cable quality assesment test.
        /// </summary>
        public short InsertionLoss { get; private set; }

        /// <summary>
        /// Return loss registered by the cable quality assesment test.
        /// </summary>
        public short ReturnLoss { get; private set; }

        /// <summary>
        /// Reports if the measurement failed in the device.
        /// </summary>
        public bool MeasurementFailed => Data.All(x => x == 0xff);

        /// <summary>
        /// BitConverter uses the host byte order. On a little-endian host, bytes 10 00 read as 16.
        /// </summary>
        protected override void ExtractValues()
        {
            // Four bytes of 0xff are reported as MeasurementFailed and decode to -1 for both
            // losses.
            CheckDataLength(4);
            InsertionLoss = BitConverter.ToInt16(Data, 0);
            ReturnLoss = BitConverter.ToInt16(Data, 2);
        }
    }
}
