/*
 * Plain holder pairing an ElementId with two public flags, Item2 and mirrored, all set by the
 * constructor.
 */
using Autodesk.Revit.DB;

namespace ZENRERO.Revit.Helpers
{
    public class ElemHanding
    {
        public ElementId Item1;
        public bool Item2;
        public bool mirrored;
        public ElemHanding(ElementId Item1, bool Item2, bool mirrored)
        {
            this.Item1 = Item1;
            this.Item2 = Item2;
            this.mirrored = mirrored;
        }
    }

}
