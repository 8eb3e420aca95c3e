#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    /// <summary>
    ///   An import may have many configurations. Generally a configuration is an
    ///   'elevation' style of the house.
    /// </summary>
    [DataContract(Namespace = "")]
    public class SharedBIMImportConfig
    {
        /// <summary>
        /// Each configuration is generally an elevation style of the house. Empty Name or Code
        /// values are left out of DataContract output when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Name { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Code { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Description { get; set; }

        /// <summary>
        /// Options can sit both here and on the import itself. Each option also links back to a
        /// Config, so an object graph can form a cycle.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public List<SharedBIMImportOption> Options { get; set; }
    }
}
