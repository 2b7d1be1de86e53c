/*
 * Turns an enum value into display text: the Description of its member, else the member name, else
 * value.ToString(), which for an undefined StatusCodeEnum value is its number.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Common.API
{
    /// <summary>
    /// 枚举扩展
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// 枚举值的说明文字（Description），没有说明时为成员名，不是成员的值为数字
        /// </summary>
        public static string GetEnumText(this Enum value)
        {
            Type type = value.GetType();
            // When several members share a value, GetName returns one of them, and that member's
            // Description decides the text.
            string name = Enum.GetName(type, value);
            if (name == null)
            {
                return value.ToString();
            }
            DescriptionAttribute attr = type.GetField(name).GetCustomAttribute<DescriptionAttribute>();
            return attr == null ? name : attr.Description;
        }
    }
}
