/*
 * Converts between the Revit UI selection, which holds element ids, and collections of elements.
 * Reading methods resolve each selected id through the document with GetElement. Writing methods
 * turn elements back into ids and hand them to SetElementIds. Each method logs its name at debug
 * level before doing anything.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;


namespace ZENRERO.Revit.Helpers
{
    internal class Revit2016_CompatibilityPatches
    {
        /// <summary>
        /// Collect the current selection from the UI and write it to a collection of type Elem.
        /// </summary>
        /// <param name="uiDoc">Current document UI handle.</param>
        /// <returns>Collection of type Elem.</returns>
        internal static ICollection<Element> SelectionToElems(UIDocument uiDoc)
        {
            Logger.LogDebug("Revit2016_CompatibilityPatches.SelectionToElems");
            //prepare C# list container
            List<Element> selectedElems = new List<Element>();
            //grab selection as collection of element ids so GetElement() can work
            foreach (ElementId id in uiDoc.Selection.GetElementIds())
            {
                //insert converted selection
                selectedElems.Add((uiDoc.Document.GetElement(id)));
            }
            return selectedElems;
        }

        internal static ElementSet SelectionToElementSet(UIDocument uiDoc)
        {
            Logger.LogDebug("Revit2016_CompatibilityPatches.SelectionToElementSet");
            // Same conversion as SelectionToElems, but the result is a Revit ElementSet instead of
            // a generic list.
            ElementSet selectedElems = new ElementSet();
            foreach (ElementId id in uiDoc.Selection.GetElementIds())
            {
                selectedElems.Insert((uiDoc.Document.GetElement(id)));
            }
            return selectedElems;
        }

        internal static void Clear_SelectedElems(UIDocument uiDoc)
        {
            Logger.LogDebug("Revit2016_CompatibilityPatches.Clear_SelectedElems");
            // Passing an empty id list replaces the selection with nothing, which deselects
            // everything.
            uiDoc.Selection.SetElementIds(new List<ElementId>());
        }

        internal static void ElemToSelection(UIDocument uiDoc, Element elem)
        {
            Logger.LogDebug("Revit2016_CompatibilityPatches.ElemToSelection");
            // The current ids are read first so the new element is added to what is already
            // selected rather than replacing it.
            ICollection<ElementId> currentSelection = uiDoc.Selection.GetElementIds();

            currentSelection.Add(elem.Id);

            uiDoc.Selection.SetElementIds(currentSelection);
        }

        internal static void ElemsToSelection(UIDocument uiDoc, ICollection<Element> elemCollection)
        {
            Logger.LogDebug("Revit2016_CompatibilityPatches.ElemsToSelection");
            // Select is lazy, so the ids are copied into a list before SetElementIds receives
            // them. This call replaces the whole selection with exactly these elements.
            var elemIds = elemCollection.Select(item => item.Id);
            uiDoc.Selection.SetElementIds(enumerableToCollection(elemIds));
        }

        internal static ICollection<T> enumerableToCollection<T>(IEnumerable<T> enumerableCollection)
        {
            Logger.LogDebug("Revit2016_CompatibilityPatches.enumerableToCollection");
            // A new List is filled item by item, so later changes to the source enumerable do not
            // affect the returned collection.
            ICollection<T> collection = new List<T>();
            foreach (T item in enumerableCollection)
            {
                collection.Add(item);
            }
            return collection;
        }
    }
}
