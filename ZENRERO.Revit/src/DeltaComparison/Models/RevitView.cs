/*
 * Wraps a Revit View to give lists a display title and a view family name. Both values are read
 * from the view each time the property is accessed, so the wrapper holds no copies of them.
 */
using Autodesk.Revit.DB;

namespace ZENRERO.Revit.DeltaComparison.Models
{
    public class RevitView : IRevitView
    {
        private readonly Autodesk.Revit.DB.View _view;

        public string Name
        {
            get { return GetViewTitle(); }
        }

        public string ViewType
        {
            get { return GetViewType(); }
        }

        public Autodesk.Revit.DB.View GetRevitComponent() => _view;

        private string GetViewTitle()
        {
            Logger.LogDebug("RevitView.GetViewTitle");
            // Sheets are titled "number - name", for example "A101 - Floor Plan"; every other view
            // type uses its plain name.
            if (_view.ViewType == Autodesk.Revit.DB.ViewType.DrawingSheet)
                return $"{((ViewSheet)_view).SheetNumber} - {((ViewSheet)_view).Name}";

            return _view.Name;
        }

        private string GetViewType()
        {
            Logger.LogDebug("RevitView.GetViewType");
            // The value comes from the VIEW_FAMILY built-in parameter as a string, not from the
            // View.ViewType enum.
            return _view.get_Parameter(BuiltInParameter.VIEW_FAMILY).AsString();
        }

        public RevitView(Autodesk.Revit.DB.View v)
        {
            _view = v;
        }
    }
}
