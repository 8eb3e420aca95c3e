/*
 * A selection filter that accepts every element and every reference, logging a debug line on each
 * check, so picking with it restricts nothing.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;
namespace ZENRERO.Revit.External_Event_Handlers
{
    public class SelObjectOptionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            Logger.LogDebug("SelObjectOptionFilter.AllowElement");
            return true;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            Logger.LogDebug("SelObjectOptionFilter.AllowReference");
            return true;
        }
    }
}
