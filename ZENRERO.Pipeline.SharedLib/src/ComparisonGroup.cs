/*
 * Describes a comparison group with string ids, a compare-to value and a condition, and holds its
 * options as a list of id, code, condition and group. Every member is always emitted, so null
 * strings appear as nil elements.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedComparisonGroup
    {
        /// <summary>
        /// The group's ids are strings here, while SharedComparisonGroupOption.Id is an int.
        /// </summary>
        [DataMember]
        public string ImportComparisonGroups_Id { get; set; }

        [DataMember]
        public string ImportComparisonGroups_CompareTo { get; set; }

        [DataMember]
        public string ImportComparisonGroups_Condition { get; set; }

        [DataMember]
        public string Options_Id { get; set; }

        [DataMember]
        public string Houses_Id { get; set; }

        [DataMember]
        public List<SharedComparisonGroupOption> Options { get; set; }
    }

    [DataContract(Namespace = "")]
    public class SharedComparisonGroupOption
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Condition { get; set; }

        [DataMember]
        public string Group { get; set; }
    }
}
