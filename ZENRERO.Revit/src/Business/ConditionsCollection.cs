/*
 * Types the shared GenericCollection for Condition items.
 */
namespace ZENRERO.Revit.Business
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ConditionsCollection : GenericCollection<Condition>
    {
        public ConditionsCollection()
        {
        }
    }
}
