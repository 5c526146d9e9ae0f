using System;
using System.ComponentModel;
using System.Reflection;

namespace cpLicensing.UtilityClasses
{
    /// <summary>
    /// Enum values from their text, and the display names their Description attributes give.
    /// </summary>
    public static class EnumUtils
    {
        /// <summary>
        /// The member named (or numbered) by value, or defaultValue when it names none.
        /// </summary>
        public static T GetValueAsEnumValue<T>(string value, T defaultValue) where T : struct
        {
            T result;
            if (!String.IsNullOrEmpty(value) && Enum.TryParse<T>(value, true, out result) && Enum.IsDefined(typeof(T), result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// The Description attribute of the member, or its name when it has none.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                DescriptionAttribute attr = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attr != null)
                {
                    return attr.Description;
                }
            }
            return value.ToString();
        }
    }
}
