/*
 * Gathers four lists for one BIM import id: options by name and code, products with integer phase,
 * manufacturer, style and unit ids beside their text, manufacturer and style pairs, and plain use
 * names. The preview creates these lists empty and adds nothing to them itself. No member sets
 * EmitDefaultValue, so null strings and zero ids are still written out.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedBIMImportPreview
    {
        /// <summary>
        /// The lists start empty so callers can Add to them without null checks.
        /// DataContractSerializer does not run constructors when it deserializes, so a payload that
        /// lacks a list leaves that property null.
        /// </summary>
        public SharedBIMImportPreview()
        {
            BIMImportPreviewMissingOptions = new List<SharedBIMImportPreviewMissingOption>();
            BIMImportPreviewMissingProducts = new List<SharedBIMImportPreviewMissingProduct>();
            BIMImportPreviewMissingStyles = new List<SharedBIMImportPreviewMissingStyle>();
            BIMImportPreviewMissingUses = new List<string>();
        }

        [DataMember]
        public int BIMImportId { get; set; }

        [DataMember]
        public List<SharedBIMImportPreviewMissingOption> BIMImportPreviewMissingOptions { get; set; }

        [DataMember]
        public List<SharedBIMImportPreviewMissingProduct> BIMImportPreviewMissingProducts { get; set; }

        [DataMember]
        public List<SharedBIMImportPreviewMissingStyle> BIMImportPreviewMissingStyles { get; set; }

        [DataMember]
        public List<string> BIMImportPreviewMissingUses { get; set; }
    }

    [DataContract(Namespace = "")]
    public class SharedBIMImportPreviewMissingOption
    {
        [DataMember]
        public string BIMImportOption_Name { get; set; }

        [DataMember]
        public string BIMImportOption_Code { get; set; }
    }

    [DataContract(Namespace = "")]
    public class SharedBIMImportPreviewMissingProduct
    {
        /// <summary>
        /// Each int id here sits beside a text field of the same kind, such as Units_Id and
        /// BIMImportProduct_Unit. An id left unset is written as 0.
        /// </summary>
        [DataMember]
        public string BIMImportProduct_Name { get; set; }

        [DataMember]
        public int BuildingPhases_Id { get; set; }

        [DataMember]
        public int Manufacturers_Id { get; set; }

        [DataMember]
        public string BIMImportProduct_Manufacturer { get; set; }

        [DataMember]
        public int Styles_Id { get; set; }

        [DataMember]
        public string BIMImportProduct_Style { get; set; }

        [DataMember]
        public string BIMImportProduct_Description { get; set; }

        [DataMember]
        public int Units_Id { get; set; }

        [DataMember]
        public string BIMImportProduct_Unit { get; set; }
    }

    [DataContract(Namespace = "")]
    public class SharedBIMImportPreviewMissingStyle
    {
        [DataMember]
        public string BIMImportProduct_Manufacturer { get; set; }

        [DataMember]
        public string BIMImportProduct_Style { get; set; }
    }
}
