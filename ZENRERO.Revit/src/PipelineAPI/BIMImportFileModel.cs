using System.Collections.Generic;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.DeltaComparison.Models;

namespace ZENRERO.Revit
{
    /// <summary>
    /// An import file (Pipeline or pending) in the import lists, with its products wrapped for
    /// review once they are loaded (DeltaComparisonHandler.GetBIMImportFileProducts).
    /// </summary>
    public class BIMImportFileModel : ObjectBase
    {
        public SharedBIMImportFile ImportFile
        {
            get { return _importFile; }
            set
            {
                _importFile = value;
                RaisePropertyChanged("ImportFile");
            }
        }

        public List<IBIMImportProductAdapter> WrappedProducts
        {
            get { return _wrappedProducts; }
            set
            {
                _wrappedProducts = value;
                RaisePropertyChanged("WrappedProducts");
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// An empty file has no BIMImport (null) until one is assigned.
        /// </summary>
        private SharedBIMImportFile _importFile = new SharedBIMImportFile();
        private List<IBIMImportProductAdapter> _wrappedProducts = new List<IBIMImportProductAdapter>();
        private bool _isChecked = false;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public BIMImportFileModel()
        {
        }

        public BIMImportFileModel(SharedBIMImportFile importFile)
        {
            _importFile = importFile;
        }
    }
}
