/*
 * Names a selection group with an id and a SortOrder integer; nothing here sorts by it.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedSelectionGroup
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int SortOrder { get; set; }
    }
}
