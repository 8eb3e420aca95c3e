/*
 * Holds a set of BIM import ids plus two lists of option name and condition text, one of them
 * keyed by elevation name, in a shape that both DataContractSerializer and XmlSerializer can
 * handle. Under XmlSerializer the root element is BIMImports, and each list is written as repeated
 * elements with no wrapper.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    [XmlRoot("BIMImports")]
    public class SharedBIMImportCalculateComparisonData
    {
        /// <summary>
        /// With [XmlElement], ids 3 and 5 become two sibling BIMImportIds elements holding 3 and 5
        /// directly under the root, and a null list writes nothing.
        /// </summary>
        [DataMember]
        [XmlElement]
        public List<int> BIMImportIds { get; set; }

        [DataMember]
        [XmlElement]
        public List<SharedBIMImportCalculateComparisonUnmodifiedOptionsData> UnmodifiedOptions { get; set; }

        [DataMember]
        [XmlElement]
        public List<SharedBIMImportCalculateComparisonElevationOptionsData> ElevationOptions { get; set; }
    }

    [DataContract(Namespace = "")]
    public class SharedBIMImportCalculateComparisonElevationOptionsData
    {
        [DataMember]
        [XmlElement]
        public string ElevationName { get; set; }

        [DataMember]
        [XmlElement]
        public string IncludedOptionName { get; set; }

        [DataMember]
        [XmlElement]
        public string IncludedOptionCondition { get; set; }
    }

    [DataContract(Namespace = "")]
    public class SharedBIMImportCalculateComparisonUnmodifiedOptionsData
    {
        [DataMember]
        [XmlElement]
        public string OptionName { get; set; }

        [DataMember]
        [XmlElement]
        public string Condition { get; set; }
    }
}
