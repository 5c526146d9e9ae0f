using System;
using System.Runtime.Serialization;

namespace Brabefen.Cloud.Client.Models
{
    /// <summary>
    /// The Data Transfer Object used from the Authentication service to transfer user metadata.
    /// </summary>
    [DataContract]
    public class UserDTO
    {
        /// <summary>
        /// Gets or sets the identifer for the user.
        /// </summary>
        /// <value>
        /// The unique identifier for the user.
        /// </value>
        [DataMember]
        public Guid id { get; set; }
        /// <summary>
        /// Gets or sets the user's user name.
        /// </summary>
        /// <value>
        /// The user's user name.
        /// </value>
        [DataMember]
        public string userName { get; set; }

        /// <summary>
        /// Gets or sets the user's email address.
        /// </summary>
        /// <value>
        /// The users email.
        /// </value>
        [DataMember]
        public string email { get; set; }
        /// <summary>
        /// Gets or sets the user's first name.
        /// </summary>
        /// <value>
        /// The user's first name.
        /// </value>
        [DataMember]
        public string firstName { get; set; }
        /// <summary>
        /// Gets or sets the user's last name.
        /// </summary>
        /// <value>
        /// The user's last name.
        /// </value>
        [DataMember]
        public string lastName { get; set; }
        /// <summary>
        /// Gets or sets the user's business phone number.
        /// </summary>
        /// <value>
        /// The user's business phone number.
        /// </value>
        [DataMember]
        public string businessPhone { get; set; }
        /// <summary>
        /// Gets or sets the name of the user's company.
        /// </summary>
        /// <value>
        /// The name of the user's company.
        /// </value>
        [DataMember]
        public string companyName { get; set; }
        /// <summary>
        /// Gets or sets the language the system should render texts when it resolves resource files.
        /// </summary>
        /// <value>
        /// The UI language ISO code.
        /// This is just like the Locale class; e.g. "en_US" or "es".
        /// </value>
        [DataMember]
        public string language { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="UserDTO"/> is primary in this tenant.
        /// </summary>
        /// <value>
        ///   <c>true</c> if primary in this tenant; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool primaryInThisTenant { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [active].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [active]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool active { get; set; }
        /// <summary>
        /// Gets or sets the tenant.
        /// </summary>
        /// <value>
        /// The tenant.
        /// </value>
        [DataMember]
        public string tenant { get; set; }
        /// <summary>
        /// Gets or sets the security stamp.
        /// </summary>
        /// <value>
        /// The security stamp.
        /// </value>
        [DataMember]
        public string SecurityStamp { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is first login.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is first login; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool isFirstLogin { get; set; }
        /// <summary>
        /// Gets or sets the last login.
        /// </summary>
        /// <value>
        /// The last login.
        /// </value>
        [DataMember]
        public DateTime? lastLogin { get; set; }
    }
}
