/*
 * Field-only marker attribute that carries no data, so only its presence matters.
 */
using System;

namespace TorvoTo._1000baseT1.Api.Misc
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InternalUsageAttribute : Attribute
    {
    }
}
