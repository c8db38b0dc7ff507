/*
 * Decodes a timestamp response: channel in byte 0, then bytes 1–8 as an unsigned count kept raw,
 * without the tick conversion the error-frame response applies.
 */
using System;

namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class CanGetTimestampResponseMessage : CanChannelIDResponseMessage
    {
        private ulong timestamp;
        public ulong Timestamp
        {
            get => timestamp;
            private set => timestamp = value;
        }
        protected override void ExtractValues()
        {
            base.ExtractValues();
            CheckDataLength(9);
            Timestamp = BitConverter.ToUInt64(Data, 1);
        }
    }
}
