using Autodesk.Revit.DB;
using System.Collections;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Summary description for the LevelAliases collection.
    /// This class inherits from CollectionBase.
    /// </summary>
    public class LevelAliases : GenericCollection<SwingAlias>
    {
        #region Constuctors
        /// <summary>
        /// Element type is SwingAlias, not LevelAlias.
        /// </summary>
        public LevelAliases() { }
        #endregion
        
    }
}
