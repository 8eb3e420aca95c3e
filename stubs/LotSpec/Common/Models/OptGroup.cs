// Stand-in for LotSpec.Common.Models.OptGroup (an option group of lotspec.xml and its selections).
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LotSpec.Common.Models
{
    public class OptGroup : INotifyPropertyChanged
    {
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// A set must hold one selection of this group.
        /// </summary>
        public bool RequireSel
        {
            get { return _requireSel; }
            set
            {
                _requireSel = value;
                RaisePropertyChanged("RequireSel");
            }
        }

        /// <summary>
        /// A set may hold more than one selection of this group.
        /// </summary>
        public bool MultiSel
        {
            get { return _multiSel; }
            set
            {
                _multiSel = value;
                RaisePropertyChanged("MultiSel");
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

        private string _name = "";
        private bool _requireSel;
        private bool _multiSel;
        private ObservableCollection<OptSel> _optSels = new ObservableCollection<OptSel>();
    }
}
