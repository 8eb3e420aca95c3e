/*
 * Carries one selection with its id, name and customizable flag, its group, and its list of
 * resources. Resources has no initializer, so it stays null until it is set.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedSelection
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IsCustomizable { get; set; }

        [DataMember]
        public SharedSelectionGroup Group { get; set; }

        [DataMember]
        public List<SharedSelectionResource> Resources { get; set; }
    }
}
