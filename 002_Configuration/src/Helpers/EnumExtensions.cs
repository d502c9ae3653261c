/*
 * Enum values and their [Description] texts, both ways. A value without the attribute reads as its
 * name.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Helpers
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }
    }

    public static class EnumHelper
    {
        /// <summary>
        /// Returns the value whose description (or name) equals the text, or the default value.
        /// </summary>
        public static T GetEnumValueFromDescription<T>(string description) where T : struct, Enum
        {
            foreach (T value in Enum.GetValues<T>())
            {
                if (value.GetDescription() == description)
                {
                    return value;
                }
            }
            return default;
        }
    }
}
