/*
 * Attaches one double to a field, read back through reflection as Value.
 */
using System;

namespace TorvoTo._1000baseT1.Api.Utils
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SamplePointPropertiesAttribute : Attribute
    {
        public double Value { get; }

        public SamplePointPropertiesAttribute(double value)
        {
            Value = value;
        }
    }
}
