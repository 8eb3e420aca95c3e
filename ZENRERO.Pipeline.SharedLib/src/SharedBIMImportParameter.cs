/*
 * Holds a name and value pair for a BIM import product. Value starts non-null, so a newly built
 * parameter's Value is written even if it is never set.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedBIMImportParameter
    {
        public SharedBIMImportParameter()
        {
            Value = "";
        }

        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Value { get; set; }
    }
}
