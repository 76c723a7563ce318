/*
 * Gives enum values a display text. A TextAttribute on an enum member supplies it, and ToText
 * falls back to the member's name.
 */
using System;
using System.Reflection;

namespace DirectShow
{
    public class TextAttribute : Attribute
    {
        public string Text;

        public TextAttribute(string text)
        {
            this.Text = text;
        }
    }
    public static class EnumExtender
    {
        /// <summary>
        /// Looks up the member named by the value's ToString and returns the first TextAttribute's
        /// Text. A value with no matching member or attribute returns its ToString.
        /// </summary>
        public static string ToText(this Enum enumeration)
        {
            MemberInfo[] memInfo = enumeration.GetType().GetMember(enumeration.ToString());
            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(TextAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    return ((TextAttribute)attrs[0]).Text;
                }
            }
            return enumeration.ToString();
        }
    }
}
