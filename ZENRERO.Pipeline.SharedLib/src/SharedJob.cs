/*
 * Gathers one job: its ids and number, customer, house, community, lot and elevation ids, user and
 * sales Guids, status codes, dates as text, price, images and flags. It also holds the full house,
 * community, lot, start location, series, user account, profile and status category objects. So
 * the record carries both the plain ids, such as LotId and HouseId, and the nested Lot and House,
 * and nothing here keeps the two in step.
 */
#region

using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedJob
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Number { get; set; }

        [DataMember]
        public string Customer { get; set; }

        [DataMember]
        public int LotId { get; set; }

        [DataMember]
        public int HouseId { get; set; }

        [DataMember]
        public int CommunityId { get; set; }

        [DataMember]
        public int ElevationId { get; set; }

        [DataMember]
        public string AdditionalOptions { get; set; }

        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public int Status { get; set; }

        [DataMember]
        public int Reversed { get; set; }

        /// <summary>
        /// StartDate and CompletionDate are strings, so no date format is enforced.
        /// </summary>
        [DataMember]
        public string StartDate { get; set; }

        [DataMember]
        public string CompletionDate { get; set; }

        [DataMember]
        public bool fp0 { get; set; }

        [DataMember]
        public bool fp1 { get; set; }

        [DataMember]
        public bool fp2 { get; set; }

        [DataMember]
        public Guid SalesId { get; set; }

        [DataMember]
        public decimal Price { get; set; }

        [DataMember]
        public string ImageOrig { get; set; }

        [DataMember]
        public string ImageThumb { get; set; }

        [DataMember]
        public int EstimateType { get; set; }

        [DataMember]
        public bool IsClosed { get; set; }

        [DataMember]
        public SharedHouse House { get; set; }

        [DataMember]
        public SharedCommunity Community { get; set; }

        [DataMember]
        public SharedLot Lot { get; set; }

        [DataMember]
        public SharedStartLocation StartsLocation { get; set; }

        [DataMember]
        public SharedSeries Series { get; set; }

        [DataMember]
        public SharedUserAccount UserAccount { get; set; }

        [DataMember]
        public SharedUserProfile Profile { get; set; }

        [DataMember]
        public SharedStatusCategory StatusCategory { get; set; }

        /// <summary>
        /// Message has no DataMember, so DataContractSerializer neither writes nor reads it.
        /// XmlSerializer ignores that and writes it as it writes any other public property.
        /// </summary>
        public string Message { get; set; }
    }
}
