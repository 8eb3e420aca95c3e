/*
 * Pairs a SharedBIMImport with file name, type name, source name and import date text. Every
 * member is always emitted, and a null BIMImport is written as a nil element.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedBIMImportFile
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public string SourceName { get; set; }

        [DataMember]
        public string ImportDate { get; set; }

        [DataMember]
        public SharedBIMImport BIMImport { get; set; }
    }
}
