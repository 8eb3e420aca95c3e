using System.Collections.ObjectModel;

namespace ZENRERO.Revit.DeltaComparison.Models
{
    /// <summary>
    /// A named group of views; the group name is kept in ViewType.
    /// </summary>
    public interface IRevitViewCollection
    {
        ObservableCollection<IRevitView> Views { get; }

        string ViewType { get; }
    }
}
