/*
 * Carries one community's record: ids, name and code, location and school district text,
 * descriptive text and file names, map coordinates, and status. Every member is a DataMember with
 * default emission, so all of them are written in alphabetical order and null strings appear as
 * nil elements.
 */
#region

using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedCommunity
    {
        /// <summary>
        /// CommunityID is spelled with a capital ID while DivisionId is not. DataContract names
        /// follow the property names exactly, so changing either spelling breaks readers.
        /// </summary>
        [DataMember]
        public int CommunityID { get; set; }

        [DataMember]
        public int DivisionId { get; set; }

        [DataMember]
        public string CommunityName { get; set; }

        [DataMember]
        public string CommunityCode { get; set; }

        [DataMember]
        public string CommunityCity { get; set; }

        [DataMember]
        public string CommunityCityLink { get; set; }

        [DataMember]
        public string CommunityTownship { get; set; }

        [DataMember]
        public string CommunityCounty { get; set; }

        [DataMember]
        public string CommunityState { get; set; }

        [DataMember]
        public string CommunityZip { get; set; }

        [DataMember]
        public string CommunitySchoolDistrict { get; set; }

        [DataMember]
        public string CommunitySchoolDistrictLink { get; set; }

        [DataMember]
        public string CommunityComments { get; set; }

        [DataMember]
        public string CommunityInfo { get; set; }

        [DataMember]
        public string CommunityDrivingDirections { get; set; }

        [DataMember]
        public string CommunityPicfile { get; set; }

        [DataMember]
        public bool CommunityPlanner { get; set; }

        /// <summary>
        /// The coordinates are decimal, so they are written as exact decimal text with no
        /// floating-point rounding.
        /// </summary>
        [DataMember]
        public decimal CommunityGLat { get; set; }

        [DataMember]
        public decimal CommunityGLng { get; set; }

        [DataMember]
        public string CommunitySitemapFile { get; set; }

        [DataMember]
        public int CommunityStatusID { get; set; }

        [DataMember]
        public string CommunityStatus { get; set; }

        [DataMember]
        public string CommunitySlug { get; set; }
    }
}
