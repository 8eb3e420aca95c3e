/*
 * Account data contract that extends the profile contract with user id, name, password, role,
 * email, message and permissions, so one serialized object carries both. One constructor fills
 * only the account fields; the other also copies every profile field from a given profile.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedUserAccount : SharedUserProfile
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string Role { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string CurrentPassword { get; set; }

        /// <summary>
        /// Left null by both constructors; callers assign it.
        /// </summary>
        [DataMember]
        public List<SharedPermission> Permissions { get; set; }

        public SharedUserAccount() { }

        /// <summary>
        /// Inherited profile fields stay null here; a null message is stored as null, unlike the
        /// overload below, and currentPassword defaults to an empty string.
        /// </summary>
        public SharedUserAccount(string userId, string userName, string password, string role, string email,
            string message, string currentPassword = "")
        {
            UserId = userId;
            UserName = userName;
            Password = password;
            Role = role;
            Email = email;
            Message = message;
            CurrentPassword = currentPassword;
        }

        /// <summary>
        /// profile is dereferenced at once, so passing null throws NullReferenceException;
        /// CurrentPassword comes from profile rather than from a parameter.
        /// </summary>
        public SharedUserAccount(string userId, string userName, string password, string role, string email,
            string message, SharedUserProfile profile)
        {
            UserId = userId;
            UserName = userName;
            Password = password;
            Role = role;
            Email = email;
            // Null becomes an empty string, so Message is never null after this constructor.
            Message = message ?? "";
            Address1 = profile.Address1;
            Address2 = profile.Address2;
            Cell = profile.Cell;
            City = profile.City;
            CobuyerFirstName = profile.CobuyerFirstName;
            CobuyerLastName = profile.CobuyerLastName;
            CobuyerPrefix = profile.CobuyerPrefix;
            CobuyerSuffix = profile.CobuyerSuffix;
            Ext = profile.Ext;
            Fax = profile.Fax;
            FirstName = profile.FirstName;
            LastName = profile.LastName;
            Phone = profile.Phone;
            Prefix = profile.Prefix;
            State = profile.State;
            Suffix = profile.Suffix;
            Zip = profile.Zip;
            CurrentPassword = profile.CurrentPassword;
        }

    }
}
