// Stand-in for WPF's WindowsBase (System.Windows.DependencyObject / DependencyProperty), used only
// when the tests run on Linux, where .NET has no WPF: values are kept per object in a dictionary.
using System.Collections.Generic;

namespace System.Windows
{
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            return _values.TryGetValue(dp, out object value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            _values[dp] = value;
        }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType, Type ownerType)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            DefaultValue = propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null;
        }

        public string Name { get; }
        public Type PropertyType { get; }
        public Type OwnerType { get; }
        internal object DefaultValue { get; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            return new DependencyProperty(name, propertyType, ownerType);
        }
    }
}
