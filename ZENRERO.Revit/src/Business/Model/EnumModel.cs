/*
 * Stores a name paired with an integer as WPF dependency properties on a DependencyObject, so
 * bound views can see changes to either value.
 */
using System.Security;
using System.Windows;

namespace ZENRERO.Revit.Business.Model
{
    public class EnumModel:DependencyObject
    {
        /// <summary>
        /// Registered without default metadata, so a string property starts as null until something
        /// sets it.
        /// </summary>
        public static DependencyProperty NameProperty = DependencyProperty.Register(nameof(Name), typeof(string), typeof(EnumModel));
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(EnumModel));
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public EnumModel()
        {
            // Replaces that null default with an empty string; Value is already 0 by default.
            Name = "";
            Value = 0;
        }
        public EnumModel(string _name, int _value)
        {
            Name = _name;
            Value = _value;
        }
    }
}
