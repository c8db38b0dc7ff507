/*
 * Bit-field and reflection helpers: response bytes are sliced with masks, and enum values are
 * mapped to and from bytes through ProtocolValueAttribute, with EnumUtils defaults as fallback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace TorvoTo._1000baseT1.Api.Utils
{
    public static class Extensions
    {
        public static bool HasAttribute<TAttribute>(this Enum enumValue) where TAttribute : Attribute
        {
            var type = enumValue.GetType();

            // Values with no named member, such as cast numbers, report false.
            if (!Enum.IsDefined(type, enumValue))
            {
                return false;
            }

            return type.GetMember(enumValue.ToString())[0].GetCustomAttribute<TAttribute>() != null;
        }

        public static T GetAttributeOfType<T>(this Enum value) where T : Attribute
        {
            // Returns the first T on the member named by the value, or null.
            var attributes = value.GetType().GetMember(value.ToString())[0].GetCustomAttributes(typeof(T), false);
            return attributes.Length > 0 ? (T)attributes[0] : null;
        }

        public static bool GetBit(this byte b, byte bit)
        {
            // The bit index counts from the least significant bit; e.g. 0x20 with bit 5 gives
            // true.
            return ((1 << bit) & b) != 0;
        }

        public static byte GetMaskedData(this byte b, byte mask)
        {
            // Example: 0x85 with mask 0xC0 keeps 0x80 and shifts right by 6, giving 2.
            return (byte)((b & mask) >> MaskToShift(mask));
        }

        public static byte ShiftWithMask(this byte value, byte mask)
        {
            // Inverse of GetMaskedData: 2 with mask 0xC0 gives 0x80; bits shifted past bit 7 are
            // dropped.
            return (byte)(value << MaskToShift(mask));
        }

        /// <summary>
        /// Counts the mask's trailing zeros; a zero mask returns 0 instead of looping forever.
        /// </summary>
        private static byte MaskToShift(byte b)
        {
            byte shiftCount = 0;
            if (b != 0)
            {
                while ((b & 1) != 1)
                {
                    shiftCount++;
                    b >>= 1;
                }
            }

            return shiftCount;
        }

        public static void Clear<T>(this BlockingCollection<T> self)
        {
            if (self == null)
            {
                return;
            }

            // Drains by taking until Count reaches zero; taken items are discarded.
            while (self.Count > 0)
            {
                self.TryTake(out var item);
            }
        }

        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        public static List<KeyValuePair<string, Enum>> GetNamesValues(Type type)
        {
            if (!type.IsEnum)
            {
                throw new InvalidOperationException();
            }

            var fields = type.GetFields();
            var namesValues = new List<KeyValuePair<string, Enum>>();
            foreach (var field in fields)
            {
                var attribute = Attribute.GetCustomAttribute(field, typeof(DisplayAttribute)) as DisplayAttribute;
                // The IsLiteral check keeps only the enum's constant fields and skips its instance
                // value field.
                if (field.IsLiteral)
                {
                    var value = field.GetValue(null) as Enum;
                    var name = attribute != null ? attribute.Name : value.ToString();
                    namesValues.Add(new KeyValuePair<string, Enum>(name, value));
                }
            }

            return namesValues;
        }

        public static string GetDisplayName(this Enum enumValue)
        {
            // Falls back to the plain name when no Display name is set or the value has no named
            // member.
            return enumValue.GetType().GetMember(enumValue.ToString()).FirstOrDefault()?.GetCustomAttribute<DisplayAttribute>()?.Name ?? enumValue.ToString();
        }

        public static TEnum ConvertFromProtocolValue<TEnum>(this byte protocolValue) where TEnum : Enum
        {
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
            {
                var valueAttribute = value.GetAttributeOfType<ProtocolValueAttribute>();
                // Scans in Enum.GetValues order and returns the first member whose attribute
                // matches; members without the attribute are skipped.
                if (valueAttribute?.Value == protocolValue)
                {
                    return value;
                }
            }

            return EnumUtils.GetDefaultValue<TEnum>();
        }

        public static byte ConvertToProtocolValue<TEnum>(this TEnum value) where TEnum : Enum
        {
            var valueAttributeOfType = value.GetAttributeOfType<ProtocolValueAttribute>();
            // Falls back to the protocol byte of the enum's default value, and to 0 if that has
            // none either.
            return valueAttributeOfType?.Value ?? EnumUtils.GetDefaultValue<TEnum>().GetAttributeOfType<ProtocolValueAttribute>()?.Value ?? 0;
        }
    }
}
