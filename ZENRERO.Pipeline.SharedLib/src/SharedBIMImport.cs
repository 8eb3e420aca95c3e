/*
 * Represents one BIM import: its identifying text, the asset it belongs to, and lists of configs,
 * options and products. Under XmlSerializer the root element is BIMImport and each list is
 * flattened into repeated elements. Under DataContractSerializer the members are written in
 * alphabetical order, and any member at its default value is skipped.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    /// <summary>
    ///   Used in the grid of imports that will be viewable from the app
    ///   gallery.
    /// </summary>
    [DataContract(Namespace = "")]
    [XmlRoot("BIMImport")]
    public class SharedBIMImport
    {
        /// <summary>
        /// An Id of 0 is not emitted, and a reader then gets 0 back; the same holds for AssetId.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public int Id { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string ImportName { get; set; }

        /// <summary>
        /// ImportDate is plain text, so its format is whatever the writer put in; nothing here
        /// parses or checks it.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string ImportDate { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string AssetType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string ImportSourceType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string ImportType { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string SourceName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public int AssetId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string AssetNumber { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public string AssetName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public List<SharedBIMImportConfig> Configs { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public List<SharedBIMImportOption> Options { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlElement]
        public List<SharedBIMImportProduct> Products { get; set; }
    }
}
