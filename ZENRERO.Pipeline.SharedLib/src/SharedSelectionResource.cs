/*
 * Describes one resource attached to a selection through SelectionId, with a type id and name,
 * title, source text, priority and a file Guid.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedSelectionResource
    {
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// ResourceTypeId and Priority are bytes, so their values must lie in 0 to 255.
        /// </summary>
        [DataMember]
        public byte ResourceTypeId { get; set; }

        [DataMember]
        public string ResourceTypeName { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Source { get; set; }

        [DataMember]
        public byte Priority { get; set; }

        [DataMember]
        public int SelectionId { get; set; }

        [DataMember]
        public Guid FileId { get; set; }
    }
}
