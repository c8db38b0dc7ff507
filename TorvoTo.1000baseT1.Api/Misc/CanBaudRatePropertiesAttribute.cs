/*
 * Field-only attribute carrying a time-quanta count that is fixed at construction and read-only
 * afterwards.
 */
using System;

namespace TorvoTo._1000baseT1.Api.Misc
{
    [AttributeUsage(AttributeTargets.Field)]
    public class CanBaudRatePropertiesAttribute : Attribute
    {
        public int TimeQuantaCount { get; }

        public CanBaudRatePropertiesAttribute(int timeQuantaCount)
        {
            TimeQuantaCount = timeQuantaCount;
        }
    }
}
