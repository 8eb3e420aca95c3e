/*
 * A singly linked list node that ties a Revit Element, a Material and a Condition together; the
 * type is internal to the assembly, and link stays null until the node is chained.
 */
using Autodesk.Revit.DB;

namespace ZENRERO.Revit.Business
{
    class LL_ElementMaterialCondition
    {
        internal Element Element = null;
        internal Material material = null;
        internal Condition condition = null;
        internal LL_ElementMaterialCondition link = null;

        internal LL_ElementMaterialCondition(Element Element, Material material, Condition condition)
        {
            this.Element = Element;
            this.material = material;
            this.condition = condition;
            this.link = null;
        }
    }
}
