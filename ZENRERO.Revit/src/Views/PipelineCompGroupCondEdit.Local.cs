using System.Collections.ObjectModel;
using System.Linq;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.DeltaComparison.Models;

namespace ZENRERO.Revit.Views
{
    public partial class PipelineCompGroupCondEdit
    {
        /// <summary>
        /// For local comparison groups, whose conditions are written with option codes: each option
        /// is offered under its Code, so Add Option inserts the code.
        /// </summary>
        public PipelineCompGroupCondEdit(ObservableCollection<LocalComparisonGroupOptionModel> _options, string _condition)
            : this(new ObservableCollection<SharedStructuralOption>(_options.Select(o => new SharedStructuralOption { Name = o.Code, Description = o.Name })), _condition)
        {
        }
    }
}
