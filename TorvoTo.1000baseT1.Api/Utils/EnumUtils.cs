using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace TorvoTo._1000baseT1.Api.Utils
{
    public static class EnumUtils
    {
        /// <summary>
        /// Get Default value for enum. Enum should have attribute <see cref="DefaultValueAttribute"/> to correctly determine default value.
        /// </summary>
        /// <typeparam name="TEnum">Type of default enum.</typeparam>
        /// <returns>Default value from attribute or <c>default</c> for enum type.</returns>
        public static TEnum GetDefaultValue<TEnum>() where TEnum : Enum
        {
            // Without the attribute this returns the zero value, which need not be a declared
            // member.
            return (TEnum)(typeof(TEnum).GetCustomAttribute<DefaultValueAttribute>()?.Value ?? default(TEnum));
        }

        public static Array GetExternalUsageValues(Type enumType)
        {
            // Non-enum types are rejected with no message.
            if (!enumType.IsEnum)
            {
                throw new InvalidOperationException();
            }

            // Members marked with InternalUsageAttribute are excluded; the rest keep the order of
            // Enum.GetValues.
            return Enum.GetValues(enumType).OfType<Enum>().Where(x => !x.HasAttribute<InternalUsageAttribute>()).ToArray();
        }
    }
}
