/*
 * Links a field to one Type; it is allowed once per field and is not inherited.
 */
using System;

namespace TorvoTo._1000baseT1.Api.Misc;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
public class RelatedResponseMessageTypeAttribute : Attribute
{
    public Type Type { get; }
        
    public RelatedResponseMessageTypeAttribute(Type type)
    {
        this.Type = type;
    }
}
