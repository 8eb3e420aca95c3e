/*
 * Pairs a group name with a fixed snapshot of element ids. The full constructor copies the given
 * list into an immutable one, so later changes to that list are not seen, and the empty
 * constructor leaves both values null.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Data model for the elements of a named group
    /// </summary>
    public class ElemsInGroup
    {
        public string groupName { get; }
        public ImmutableList<ElementId> elementIdsInGroup { get;  }

        public ElemsInGroup() { }
        public ElemsInGroup(string groupName, List<ElementId> elementIdsInGroup)
        {
            this.groupName = groupName;
            this.elementIdsInGroup = elementIdsInGroup.ToImmutableList();
        }
    }
}
