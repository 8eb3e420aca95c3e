/*
 * Holds one product line of a BIM import: its descriptive text, a quantity, the config and option
 * it links to, and lists of parameters and element id values. Every member uses EmitDefaultValue =
 * false, so null references and zero numbers are left out of DataContract output. Under
 * XmlSerializer the lists become repeated elements without wrappers.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    /// <summary>
    ///   An import within a configuration may have many product. These products
    ///   will display on the MarketProductView page
    /// </summary>
    [DataContract(Namespace = "")]
    public class SharedBIMImportProduct
    {
        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Name { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Description { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Level { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string SKU { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Unit { get; set; }

        /// <summary>
        /// A Quantity of 0 is omitted from DataContract output and reads back as 0, so zero and
        /// absent cannot be told apart.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public decimal Quantity { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Use { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Phase { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Style { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Config and Option are written as full nested copies rather than as references, so a
        /// config shared by 10 products appears 10 times in the output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public SharedBIMImportConfig Config { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public SharedBIMImportOption Option { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public List<SharedBIMImportParameter> Parameters { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public List<SharedBIMImportProductElementIds> ElementIds { get; set; }
    }

    [DataContract(Namespace = "")]
    public class SharedBIMImportProductElementIds
    {
        [DataMember(EmitDefaultValue = false)]
        public string Value { get; set; }
    }
}
