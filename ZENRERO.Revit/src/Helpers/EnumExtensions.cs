using System;
using System.ComponentModel;
using System.Reflection;

namespace ZENRERO.Revit.Helpers
{
    internal static class EnumExtensions
    {
        /// <summary>
        /// Used to get Description value for enum
        /// </summary>
        /// <param name="value">Enum that need to get description</param>
        /// <returns>Returns a description of enum</returns>
        internal static string GetDescription(this Enum value)
        {
            // The field is looked up by the enum's name, so a combined flags value or an undefined
            // number finds no field and the attribute lookup receives null.
            FieldInfo fi = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
            // Members without a DescriptionAttribute fall back to the member name.
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
