/*
 * Holds a status category's id, name and an Order integer; SharedJob nests it as StatusCategory.
 */
#region

using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedStatusCategory
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Order { get; set; }
    }
}
