// Stand-in for LotSpec.Common.Models.OptSet (a named set of option selections in lotspec.xml).
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LotSpec.Common.Models
{
    public class OptSet : INotifyPropertyChanged
    {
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

        /// <summary>
        /// The set is solved with materials.
        /// </summary>
        public bool ForMaterials
        {
            get { return _forMaterials; }
            set
            {
                _forMaterials = value;
                RaisePropertyChanged("ForMaterials");
            }
        }

        public ObservableCollection<OptSel> OptSels
        {
            get { return _optSels; }
            set
            {
                _optSels = value;
                RaisePropertyChanged("OptSels");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _code = "";
        private string _name = "";
        private bool _isSelected;
        private bool _forMaterials = true;
        private ObservableCollection<OptSel> _optSels = new ObservableCollection<OptSel>();
    }
}
