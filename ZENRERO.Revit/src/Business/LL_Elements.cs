/*
 * A singly linked list node wrapping one Revit Element, internal to the assembly; a new node has
 * no successor.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace ZENRERO.Revit.Business
{
    class LL_Elements
    {
        internal Element Element = null;
        internal LL_Elements link = null;

        internal LL_Elements(Element Element)
        {
            this.Element = Element;
            this.link = null;
        }
    }
}
