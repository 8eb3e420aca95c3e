/*
 * Carries one lot: its id, number and community, the list of allowed plan ids, costs and size as
 * decimals, address and coordinates, status and icon ids and names, and whether it can be
 * selected. Every member is written, in alphabetical order, under DataContractSerializer.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedLot
    {
        /// <summary>
        /// AllowablePlans starts as an empty list so callers can add to it at once.
        /// DataContractSerializer skips this constructor when it reads, so a payload without the
        /// list leaves it null.
        /// </summary>
        public SharedLot()
        {
            AllowablePlans = new List<int>();
        }

        [DataMember]
        public List<int> AllowablePlans { get; set; }

        [DataMember]
        public int LotID { get; set; }

        [DataMember]
        public string LotNum { get; set; }

        [DataMember]
        public int CommunityId { get; set; }

        /// <summary>
        /// CommunityPhaseId is a short, so it holds only -32768 to 32767; a larger value in the
        /// data fails deserialization.
        /// </summary>
        [DataMember]
        public short CommunityPhaseId { get; set; }

        [DataMember]
        public int CommunityStatusCategoryId { get; set; }

        [DataMember]
        public decimal LotCost { get; set; }

        [DataMember]
        public decimal LotPremium { get; set; }

        [DataMember]
        public decimal LotMarkup { get; set; }

        /// <summary>
        /// LotTotal is stored, not computed; nothing here ties it to LotCost, LotPremium or
        /// LotMarkup.
        /// </summary>
        [DataMember]
        public decimal LotTotal { get; set; }

        [DataMember]
        public decimal LotAcre { get; set; }

        [DataMember]
        public decimal LotWidth { get; set; }

        [DataMember]
        public decimal LotDepth { get; set; }

        [DataMember]
        public string LotAddress { get; set; }

        [DataMember]
        public string LotCity { get; set; }

        [DataMember]
        public string LotState { get; set; }

        [DataMember]
        public string LotZip { get; set; }

        [DataMember]
        public decimal Lotlat { get; set; }

        [DataMember]
        public decimal LotLong { get; set; }

        [DataMember]
        public int LotStatusSystem_Id { get; set; }

        [DataMember]
        public int LotStatusCategories_Id { get; set; }

        [DataMember]
        public int LotIcons_Id { get; set; }

        [DataMember]
        public string LotStatusSales_Name { get; set; }

        [DataMember]
        public string LotStatusSystem_Name { get; set; }

        [DataMember]
        public int LotIconSets_Id { get; set; }

        [DataMember]
        public string LotIcons_File { get; set; }

        [DataMember]
        public bool IsSelectable { get; set; }
    }
}
