/*
 * Holds a permission name and its description text.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace ZENRERO.Pipeline.SharedLib
{
    [DataContract(Namespace = "")]
    public class SharedPermission
    {
        /// <summary>
        /// The empty constructor is kept because declaring the two-argument one removes the
        /// implicit default, and XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public SharedPermission()
        {

        }

        public SharedPermission(string permissionName, string permissionsDescriptions)
        {
            PermissionName = permissionName;
            PermissionsDescriptions = permissionsDescriptions;
        }

        [DataMember]
        public string PermissionName { get; set; }

        [DataMember]
        public string PermissionsDescriptions { get; set; }
    }
}
