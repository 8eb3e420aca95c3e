/*
 * Data contract describing one structural option: identifiers and texts, elevation, multiples and
 * global flags, a cost, its group, type and room each sent as an id with a matching name, and its
 * selections.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedStructuralOption
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Salesdescription { get; set; }

        [DataMember]
        public bool Elevation { get; set; }

        [DataMember]
        public bool AllowMultiples { get; set; }

        [DataMember]
        public bool IsGlobalOption { get; set; }

        [DataMember]
        public decimal Cost { get; set; }

        /// <summary>
        /// GroupId and GroupName, like the type and room pairs below, are set separately; nothing
        /// here keeps an id and its name in step.
        /// </summary>
        [DataMember]
        public int GroupId { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public int OptionTypeId { get; set; }

        [DataMember]
        public string OptionTypeName { get; set; }

        [DataMember]
        public int OptionRoomId { get; set; }

        [DataMember]
        public string OptionRoomName { get; set; }

        /// <summary>
        /// No initializer, so this list is null until assigned; check before iterating.
        /// </summary>
        [DataMember]
        public List<SharedSelection> OptionSelections { get; set; }
    }
}
