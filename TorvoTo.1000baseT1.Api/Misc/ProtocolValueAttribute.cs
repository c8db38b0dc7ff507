/*
 * Field-only attribute holding a single byte value, set in the constructor and read-only
 * afterwards.
 */
using System;

namespace TorvoTo._1000baseT1.Api.Misc
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ProtocolValueAttribute : Attribute
    {
        public byte Value { get; }

        public ProtocolValueAttribute(byte value)
        {
            Value = value;
        }
    }
}
