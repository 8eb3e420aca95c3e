/*
 * Holds a series with a numeric id, title, code and description; SharedHouse and SharedJob nest
 * it.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedSeries
    {
        [DataMember]
        public int SeriesId { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
