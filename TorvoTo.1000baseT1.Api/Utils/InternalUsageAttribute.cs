/*
 * Marker on fields; EnumUtils.GetExternalUsageValues omits enum values carrying it.
 */
using System;

namespace TorvoTo._1000baseT1.Api.Utils
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InternalUsageAttribute : Attribute
    {
    }
}
