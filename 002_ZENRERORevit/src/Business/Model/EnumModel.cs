using System.Security;

namespace ZENRERO.Revit.Business.Model
{
    /// <summary>
    /// Pairs a label with a number so enumeration choices can be bound in lists; change notices let
    /// WPF track changes to Name and Value. Every Component holds one, so this must not be a WPF
    /// type (the scanner builds Components where WPF is not loaded).
    /// </summary>
    public class EnumModel : ObjectBase
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged(nameof(Name)); }
        }

        private int _value;
        public int Value
        {
            get { return _value; }
            set { _value = value; RaisePropertyChanged(nameof(Value)); }
        }

        /// <summary>
        /// Parameterless constructor starts Name at empty rather than null, so bindings see a
        /// string.
        /// </summary>
        public EnumModel()
        {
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
