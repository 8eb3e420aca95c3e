using System.Xml.Serialization;

namespace ZENRERO.Revit.API.Models
{
    /// <summary>
    /// Root of the as-built XML file: the house and, per configuration, its options and products.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Namespace)]
    [XmlRoot("asbuilthouse", Namespace = Namespace, IsNullable = false)]
    public class asbuilthouse
    {
        public const string Namespace = "urn:Pipeline-AsBuilt.xsd";

        public string housecode { get; set; }

        public string housename { get; set; }

        public string series { get; set; }

        [XmlElement("configuration")]
        public asbuilthouseConfiguration[] configuration { get; set; }

        [XmlAttribute]
        public string source { get; set; }

        [XmlAttribute]
        public string version { get; set; }
    }

    /// <summary>
    /// One configuration of the as-built house.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = asbuilthouse.Namespace)]
    public class asbuilthouseConfiguration
    {
        [XmlArrayItem("option", IsNullable = false)]
        public asbuilthouseConfigurationOption[] options { get; set; }

        [XmlArrayItem("product", IsNullable = false)]
        public asbuilthouseConfigurationProduct[] products { get; set; }

        [XmlAttribute]
        public string name { get; set; }
    }

    /// <summary>
    /// One option of a configuration.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = asbuilthouse.Namespace)]
    public class asbuilthouseConfigurationOption
    {
        [XmlAttribute]
        public string code { get; set; }

        [XmlAttribute]
        public string description { get; set; }
    }

    /// <summary>
    /// One scanned product of a configuration, with the values the scanner holds for it.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = asbuilthouse.Namespace)]
    public class asbuilthouseConfigurationProduct
    {
        [XmlAttribute]
        public string name { get; set; }

        public string product_description { get; set; }

        public string product_qnt { get; set; }

        public string product_unit { get; set; }

        public string product_category { get; set; }

        public string option_name { get; set; }

        public string option_group { get; set; }

        public string level { get; set; }

        public string phase_code { get; set; }

        public string sku { get; set; }

        public string use { get; set; }

        public string style { get; set; }
    }
}
