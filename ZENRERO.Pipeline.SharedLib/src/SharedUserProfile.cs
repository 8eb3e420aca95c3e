/*
 * Data contract holding a buyer's name, contact and address details, a co-buyer's name parts and a
 * current password. The full constructor sets every field, turning only a few optional fields from
 * null into empty strings.
 */
using System.Runtime.Serialization;

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedUserProfile 
    {
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public string Phone { get; set; }
        [DataMember]
        public string Ext { get; set; }
        [DataMember]
        public string Cell { get; set; }
        [DataMember]
        public string Fax { get; set; }
        [DataMember]
        public string Address1 { get; set; }
        [DataMember]
        public string Address2 { get; set; }
        [DataMember]
        public string City { get; set; }
        [DataMember]
        public string State { get; set; }
        [DataMember]
        public string Zip { get; set; }
        /// <summary>
        /// CurrentPassword sits in the profile, so the account constructor taking a profile copies
        /// it from there.
        /// </summary>
        [DataMember]
        public string CurrentPassword { get; set; }
        [DataMember]
        public string Prefix { get; set; }
        [DataMember]
        public string Suffix { get; set; }
        [DataMember]
        public string CobuyerFirstName { get; set; }
        [DataMember]
        public string CobuyerLastName { get; set; }
        [DataMember]
        public string CobuyerPrefix { get; set; }
        [DataMember]
        public string CobuyerSuffix { get; set; }

        /// <summary>
        /// Both SharedUserAccount constructors implicitly call this base constructor, so removing
        /// it would break them.
        /// </summary>
        public SharedUserProfile() { }

        /// <summary>
        /// Parameters map one to one onto same-named properties; currentPassword is optional and
        /// defaults to an empty string.
        /// </summary>
        public SharedUserProfile(string firstName, string lastName, string phone, string ext, string cell, string fax,
            string address1, string address2, string city, string state, string zip, string prefix,
            string suffix, string cobuyerFirstName, string cobuyerLastName, string cobuyerPrefix, string cobuyerSuffix
            ,string currentPassword="")
        {
            FirstName = firstName;
            LastName = lastName;
            Phone = phone;
            // Only Ext, Cell, Fax and Address2 are normalized: passing null for ext gives Ext "",
            // while passing null for city leaves City null.
            Ext = ext == null? "" : ext;
            Cell = cell == null? "" : cell;
            Fax = fax == null ? "" : fax;
            Address1 = address1;
            Address2 = address2 == null ? "" : address2;
            City = city;
            State = state;
            Zip = zip;
            Prefix = prefix;
            Suffix = suffix;
            CobuyerFirstName = cobuyerFirstName;
            CobuyerLastName = cobuyerLastName;
            CobuyerPrefix = cobuyerPrefix;
            CobuyerSuffix = cobuyerSuffix;
            CurrentPassword = currentPassword;
        }
    }
}
