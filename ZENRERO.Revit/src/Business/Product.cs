using System.Collections.Generic;
using static ZENRERO.Revit.Business.ProductToScanResult;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// One quantity line found by the scanner for a condition. Quantity stays text as the scanner
    /// formats it; the Pipeline upload converts it to a number.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Product
    {
        public string Name { get; set; } = "";

        public string Desc { get; set; } = "";

        public string Quantity { get; set; } = "";

        public string Unit { get; set; } = "";

        public string Category { get; set; } = "";

        /// <summary>
        /// The design option the element is in ("Option Set : Option"), or "Main Model".
        /// </summary>
        public string OptionName { get; set; } = "";

        public string OptionGroup { get; set; } = "";

        /// <summary>
        /// The element id as text.
        /// </summary>
        public string UniqueId { get; set; } = "";

        /// <summary>
        /// The element ids of all elements summed into this line.
        /// </summary>
        public List<string> UniqueIds { get; set; } = new List<string>();

        /// <summary>
        /// "LEVEL" when the condition reports by level; ParameterValue then holds the level.
        /// </summary>
        public string ParameterName { get; set; } = "";

        public string ParameterValue { get; set; } = "";

        public string Phase { get; set; } = "";

        public string SKU { get; set; } = "";

        public string Use { get; set; } = "";

        public string Style { get; set; } = "";

        public Condition ProductCondition { get; set; }

        /// <summary>
        /// Where the quantity came from (parameter, material, ...).
        /// </summary>
        public ScanResult Source { get; set; } = ScanResult.unspecified;

        /// <summary>
        /// Names of the groups the product belongs to; null when it belongs to none.
        /// </summary>
        public IEnumerable<string> VREZGroups { get; set; }
    }
}
