/*
 * Decodes a CAN error-frame response: the base class reads the channel from byte 0, then byte 1
 * gives the error type and bytes 2–9 a timestamp.
 */
using TorvoTo._1000baseT1.Api.Misc;
using System;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class CanErrorFrameResponseMessage : CanChannelIDResponseMessage
    {
        private CanFrameErrorType frameErrorType;
        private DateTime timestamp;
        public CanFrameErrorType FrameErrorType
        {
            get => frameErrorType;
            private set => frameErrorType = value;
        }
        public DateTime Timestamp
        {
            get => timestamp;
            private set => timestamp = value;
        }
        protected override void ExtractValues()
        {
            base.ExtractValues();
            CheckDataLength(10);
            FrameErrorType = (CanFrameErrorType)Data[1];
            // Bytes 2–9 are read in machine byte order; e.g. a raw count of 1,500 becomes 150
            // DateTime ticks.
            var timestampTicks = BitConverter.ToInt64(Data, 2) / 10; // timer clock is 10ns and a tick 100ns so we divide by 10
            Timestamp = new DateTime(timestampTicks);
        }
    }
}
