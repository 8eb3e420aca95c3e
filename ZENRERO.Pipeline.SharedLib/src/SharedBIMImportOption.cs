/*
 * Holds one option of a BIM import, with its name, abbreviation, code, condition text, description
 * and the config it links to; members at their default value are omitted.
 */
#region

using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    /// <summary>
    ///   An import within a configuration may have many options. These options
    ///   will display on the MarketProductView page
    /// </summary>
    [DataContract(Namespace = "")]
    public class SharedBIMImportOption
    {
        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Name { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Abbreviation { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Code { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Condition { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Description { get; set; }

        /// <summary>
        /// Config is serialized as a nested copy. If that config's Options list contains this same
        /// option, serialization would loop, so no such back link may exist when the graph is
        /// serialized.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public SharedBIMImportConfig Config { get; set; }
    }
}
