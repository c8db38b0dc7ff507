/*
 * Requests a T1000 register read; the payload is the single Register byte, which the caller sets
 * before sending.
 */
namespace TorvoTo._1000baseT1.Api.RequestMessages.DeviceDiagnostic
{
    public class ReadT1000RegisterRequestMessage : RequestMessage
    {
        public override MessageID ID => MessageID.ReadT1000Register;

        public byte Register { get; set; }

        protected override byte[] GetBytes()
        {
            return new[]
            {
                Register
            };
        }
    }
}
