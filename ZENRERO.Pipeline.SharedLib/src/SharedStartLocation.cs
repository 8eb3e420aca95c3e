/*
 * Describes a location and its parent as flat pairs of id, name, path and email, so only one level
 * of parent is carried. ParentLocationId is a plain int, so an unset parent reads as 0.
 */
#region

using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedStartLocation
    {
        [DataMember]
        public int LocationId { get; set; }

        [DataMember]
        public string LocationName { get; set; }

        [DataMember]
        public string LocationPath { get; set; }

        [DataMember]
        public string LocationEmail { get; set; }

        [DataMember]
        public int ParentLocationId { get; set; }

        [DataMember]
        public string ParentLocationName { get; set; }

        [DataMember]
        public string ParentLocationPath { get; set; }

        [DataMember]
        public string ParentLocationEmail { get; set; }
    }
}
