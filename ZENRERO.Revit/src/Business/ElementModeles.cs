using Autodesk.Revit.DB;
using System.Collections;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Summary description for Element Collection.
    /// This class inherits from CollectionBase.
    /// </summary>
    public class ElementModeles : GenericCollection<ElementModel>
    {
        #region Constuctors
        /// <summary>
        /// Typed list of ElementModel rows; adds no members beyond GenericCollection.
        /// </summary>
        public ElementModeles() { }
        #endregion

    }
}
