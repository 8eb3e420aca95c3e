/*
 * Bindable wrapper pairing a SharedStructuralOption with a checked flag and a display name. Each
 * setter stores the value and raises a change notification through ObjectBase's
 * RaisePropertyChanged.
 */
using ZENRERO.Pipeline.SharedLib;
using System;

namespace ZENRERO.Revit.PipelineAPI
{
    public class PipelineStructuralOptionModel : ObjectBase
    {
        private SharedStructuralOption _pipelineOpt = new SharedStructuralOption();
        private Boolean _ischecked = false;
        private string _name = "";

        public SharedStructuralOption PipelineOpt
        {
            get { return _pipelineOpt; }
            set
            {
                _pipelineOpt = value;
                RaisePropertyChanged("PipelineOpt");
            }
        }

        public Boolean IsChecked
        {
            get { return _ischecked; }
            set
            {
                _ischecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public String Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public PipelineStructuralOptionModel()
        {

        }

        /// <summary>
        /// Copies only the option reference, so both models share one SharedStructuralOption.
        /// IsChecked and Name start at false and empty, and no notification is raised.
        /// </summary>
        public PipelineStructuralOptionModel(PipelineStructuralOptionModel popt)
        {
            _pipelineOpt = popt.PipelineOpt;
        }
    }
}
