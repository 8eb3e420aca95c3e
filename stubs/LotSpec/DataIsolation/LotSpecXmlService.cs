// Stand-in for LotSpec.DataIsolation.Helpers.LotSpecXmlService (loads lotspec.xml for the DAOs).
using System.Xml.Linq;

namespace LotSpec.DataIsolation.Helpers
{
    public class LotSpecXmlService
    {
        public LotSpecXmlService(double centerLabelMaxObjectExtents, double groupLabelsMaxObjectDistance)
        {
            CenterLabelMaxObjectExtents = centerLabelMaxObjectExtents;
            GroupLabelsMaxObjectDistance = groupLabelsMaxObjectDistance;
        }

        public double CenterLabelMaxObjectExtents { get; }

        public double GroupLabelsMaxObjectDistance { get; }

        /// <summary>
        /// Reads the file afresh on every call and returns its root element (LotSpec).
        /// </summary>
        public XElement Load(string filePath)
        {
            return XDocument.Load(filePath).Root;
        }
    }
}
