/*
 * Carries one house plan: ids and names, base price, square footage per area as ints, room counts
 * as text, image file names, its series, and five feature flags. The series and flags are public
 * fields rather than properties; DataContractSerializer still writes them because they carry
 * DataMember.
 */
#region

using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedHouse
    {
        [DataMember]
        public int HouseId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string SalesName { get; set; }

        [DataMember]
        public string PlanNo { get; set; }

        [DataMember]
        public decimal BasePrice { get; set; }

        [DataMember]
        public int BasementSQF { get; set; }

        [DataMember]
        public int FirstSQF { get; set; }

        [DataMember]
        public int SecondSQF { get; set; }

        [DataMember]
        public int GarageSQF { get; set; }

        [DataMember]
        public int HeatedSQF { get; set; }

        [DataMember]
        public int TotalSQF { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Stories { get; set; }

        [DataMember]
        public string Bedrooms { get; set; }

        [DataMember]
        public string Bathrooms { get; set; }

        [DataMember]
        public string Garage { get; set; }

        [DataMember]
        public string HomeStyle { get; set; }

        [DataMember]
        public string PicFile { get; set; }

        [DataMember]
        public string PicFile2 { get; set; }

        [DataMember]
        public string ImgBasement { get; set; }

        [DataMember]
        public string ImgFirstFloor { get; set; }

        [DataMember]
        public string ImgSecondFloor { get; set; }

        /// <summary>
        /// The initializer gives a new house an empty series. DataContractSerializer skips
        /// initializers when it deserializes, so Series is null when the data leaves it out.
        /// </summary>
        [DataMember]
        public SharedSeries Series = new SharedSeries();

        /// <summary>
        /// The = false initializers match the bool default, so these flags read false when they are
        /// absent either way.
        /// </summary>
        [DataMember]
        public bool FloorPlanner = false;

        [DataMember]
        public bool ExteriorDesigner = false;

        [DataMember]
        public bool InteriorDesigner = false;

        [DataMember]
        public bool MediaCenter = false;

        [DataMember]
        public bool Options = false;
    }
}
