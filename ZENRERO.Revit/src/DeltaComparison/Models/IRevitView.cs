namespace ZENRERO.Revit.DeltaComparison.Models
{
    /// <summary>
    /// A Revit view as the preview lists it: a display name, its view family and the view itself.
    /// </summary>
    public interface IRevitView
    {
        string Name { get; }

        string ViewType { get; }

        Autodesk.Revit.DB.View GetRevitComponent();
    }
}
