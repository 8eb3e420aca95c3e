// Stand-in for LotSpec.Common.Models.OptSel (one option selection of a lotspec.xml option group).
using System.ComponentModel;

namespace LotSpec.Common.Models
{
    public class OptSel : INotifyPropertyChanged
    {
        public OptSel(bool isSelected)
        {
            _isSelected = isSelected;
        }

        public string Code
        {
            get { return _code; }
            set
            {
                _code = value;
                RaisePropertyChanged("Code");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                _isDefault = value;
                RaisePropertyChanged("IsDefault");
            }
        }

        /// <summary>
        /// The group this selection belongs to.
        /// </summary>
        public OptGroup OptGroup
        {
            get { return _optGroup; }
            set
            {
                _optGroup = value;
                RaisePropertyChanged("OptGroup");
            }
        }

        // A ListBox without an item template shows this.
        public override string ToString()
        {
            return Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _code = "";
        private string _name = "";
        private bool _isSelected;
        private bool _isDefault;
        private OptGroup _optGroup;
    }
}
