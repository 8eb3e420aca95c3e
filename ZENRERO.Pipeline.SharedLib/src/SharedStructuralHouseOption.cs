/*
 * Data contract pairing one structural option with one house, adding that pairing's square
 * footage, elevation and active flags, image location, cost and a message; the empty Namespace
 * keeps its XML elements unqualified.
 */
using System.Runtime.Serialization;

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedStructuralHouseOption
    {
        [DataMember]
        public int StructuralHouseOptionId { get; set; }

        [DataMember]
        public int SquareFootage { get; set; }

        [DataMember]
        public bool DefaultElevation { get; set; }

        [DataMember]
        public bool Active { get; set; }

        [DataMember]
        public string ImageFilename { get; set; }

        [DataMember]
        public string ImageAbsolutePath { get; set; }

        [DataMember]
        public string ImageDirectory { get; set; }

        [DataMember]
        public decimal Cost { get; set; }

        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// These are public fields, and DataMember still serializes them; the initializers give
        /// fresh empty objects on construction.
        /// </summary>
        [DataMember]
        public SharedStructuralOption StructuralOption = new SharedStructuralOption();

        [DataMember]
        public SharedHouse House = new SharedHouse();
    }
}
