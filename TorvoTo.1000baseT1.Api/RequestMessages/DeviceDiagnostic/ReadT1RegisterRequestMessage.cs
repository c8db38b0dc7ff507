/*
 * Three small diagnostic requests. The register read sends the device number followed by the two
 * BitConverter bytes of the register address. Each test-mode request sends a single byte with its
 * mode placed under a three-bit mask.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;
using System;
using System.Linq;
using System.Text;

namespace TorvoTo._1000baseT1.Api.RequestMessages.DeviceDiagnostic
{
    public class ReadT1RegisterRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.ReadT1Register;

        //Device Nr. 1 -> T1 Master; Device Nr. 2 -> T1 Slave
        public byte Device { get; set; }
        public ushort RegisterAddress { get; set; }

        protected override byte[] GetBytes()
        {
            // Example: Device 1 and address 0x0834 give {0x01, 0x34, 0x08} on a little-endian
            // platform, with the device byte first.
            return BitConverter.GetBytes(this.RegisterAddress).Prepend(this.Device).ToArray();
        }
    }

    public class T1_1000TestModeRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.T1_1000TestMode;
        public TestMode1000 TestMode { get; set; }

		public const byte cTestModeMask = 0b00000111;

        protected override byte[] GetBytes()
        {
            byte b = 0x00;

            // The 1000 test mode is cast to byte and placed under the three-bit mask; the other
            // five bits stay zero.
            b |= ((byte)TestMode).ShiftWithMask(cTestModeMask);         //Test Mode

            return new byte[] { b };
        }
    }

    public class T1_100TestModeRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.T1_100TestMode;
        public TestMode100 TestMode { get; set; }

		public const byte cTestModeMask = 0b00000111;

        protected override byte[] GetBytes()
        {
            byte b = 0x00;

            // Same single-byte, three-bit layout as the 1000 test-mode request, carrying the 100
            // test mode.
            b |= ((byte)TestMode).ShiftWithMask(cTestModeMask);         //Test Mode

            return new byte[] { b };
        }
    }
}
