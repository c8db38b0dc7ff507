/*
 * Shared state for every frame type: identifier, timestamp, error flag and a payload array that
 * FrameLength both reads and reallocates.
 */
using System;

namespace TorvoTo.InterfaceDrivers.Common
{
    public class FrameBase
    {
        private byte[] _data;

        public int Identifier { get; set; }
        public TimeSpan Timestamp { get; set; }
        public int FrameLength
        {
            // Throws if Data is null.
            get => _data.Length;
            // Replaces the payload with a new zero-filled array of that size, so any earlier bytes
            // are dropped.
            set => _data = new byte[value];
        }
        public bool IsErrorFrame { get; set; }
        public byte[] Data { get => _data; set => _data = value; }
        public FrameBase(long time)
        {
            // A tick is 100 ns, so multiplying by 10 reads time as microseconds: 1500 gives 15000
            // ticks, 1.5 ms.
            Timestamp = TimeSpan.FromTicks(time * 10);
        }
        public override string ToString()
        {
            return $"ID:{Identifier}; Data:{string.Join(" ", Data)};";
        }
    }
}
