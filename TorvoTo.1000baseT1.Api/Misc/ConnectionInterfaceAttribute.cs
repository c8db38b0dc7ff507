/*
 * Tags a type with its InterfaceType; it has no AttributeUsage, so any target accepts it.
 */
using System;

namespace TorvoTo._1000baseT1.Api.Misc
{
    public class ConnectionInterfaceAttribute : Attribute
    {
        public InterfaceType InterfaceType { get; }
        public ConnectionInterfaceAttribute(InterfaceType interfaceType)
        {
            InterfaceType = interfaceType;
        }
    }
}
