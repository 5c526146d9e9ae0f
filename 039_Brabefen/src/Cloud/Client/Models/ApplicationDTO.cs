using System.Runtime.Serialization;

namespace Brabefen.Cloud.Client.Models
{
    /// <summary>
    /// The Data Transfer Object used from the Authentication service to transfer application metadata.
    /// </summary>
    [DataContract]
    public class ApplicationDTO
    {
        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>
        /// The unique name of the application.
        /// </value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the company that the application is registered to.
        /// </summary>
        /// <value>
        /// The full name of the company that this application belongs to.
        /// </value>
        [DataMember]
        public string Company { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this application is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsActive { get; set; }

        /// <summary>
        /// Performs an implicit conversion from <see cref="ApplicationDTO" /> to <see cref="System.String" />.
        /// </summary>
        /// <remarks>
        /// This conversion is mainly done for convenience since we just want to use the Application NAME as the scope at times.
        /// </remarks>
        /// <param name="app">The application DTO.</param>
        /// <returns>A System.String object the represents the application name.</returns>
        public static implicit operator string(ApplicationDTO app)
        {
            // Throws NullReferenceException when app is null; ApplicationDTO.Empty converts to
            // null, not to "".
            return app.Name;
        }

        /// <summary>
        /// Returns a System.String that represents this instance.
        /// </summary>
        /// <returns>A System.String that represents this instance.</returns>
        public override string ToString()
        {
            // Goes through the implicit conversion, so it returns Name and can return null.
            return (string) this;
        }

        /// <summary>
        /// Gets an empty application object.
        /// </summary>
        /// <value>
        /// A blank application object with empty values.
        /// </value>
        public static readonly ApplicationDTO Empty = new ApplicationDTO
        {
            Name = null,
            Company = null,
            IsActive = false
        };
    }
}
