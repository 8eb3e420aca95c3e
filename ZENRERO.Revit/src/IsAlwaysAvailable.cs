/*
 * Availability check that reports its command as enabled in every context, even with no document
 * open.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace ZENRERO.Revit
{
    public class IsAlwaysAvailable : IExternalCommandAvailability
    {

        public bool IsCommandAvailable(UIApplication ui, CategorySet cs)
        {

            return true;
        }

    }
}
