/*
 * Wraps one mutable byte so it can be shared by reference.
 */
namespace TorvoTo._1000baseT1.Api.Misc
{
    public class ByteWrapper
    {
        private byte _byte;

        public byte Byte
        {
            get => _byte;
            set => _byte = value;
        }
    }
}
