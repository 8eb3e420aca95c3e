/*
 * Wraps CollectionBase with typed calls to add, remove by index and fetch by index, each of which
 * logs a debug line and then works on InnerList directly.
 */
using System.Collections;
using System.Runtime.InteropServices;
using ZENRERO.Revit;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Summary description for GenericCollection.
    /// </summary>
    [ComVisible(false)]
    public class GenericCollection<GenericType> : CollectionBase
    {
        #region Methods
        public void Add(GenericType GenericObject)
        {
            Logger.LogDebug("GenericCollection.Add");
            // Going through InnerList skips the OnInsert and OnValidate hooks of CollectionBase.
            InnerList.Add(GenericObject);
        }

        public void Remove(int index)
        {
            Logger.LogDebug("GenericCollection.Remove");
            // An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
            InnerList.RemoveAt(index);
        }

        public GenericType Item(int index)
        {
            Logger.LogDebug("GenericCollection.Item");
            return ((GenericType)InnerList[index]);
        }
        #endregion
    }
}
