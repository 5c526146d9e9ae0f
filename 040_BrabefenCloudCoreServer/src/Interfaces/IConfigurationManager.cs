using System;
using System.Linq;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /*
     * Centralizes configuration. The intent here is to hide the different configuration mechanisms
     * used within a Windows Azure service - local/cloud/plugin/etc. Access can be configured to read
     * a single source or any number of sources. It is a design decision and not a limitation of this
     * interface that there is no ability to point the configuration manager at a source like a json
     * file. It must be configured in code when the service site loads. We are banking on the idea
     * that the intended configuration sources are sufficient for simplifying hosted service config
     * management. If at some point it is deemed valuable to create an implementation that can source
     * configuration from something like .ini files, then that specific implementation may include a
     * constructor that takes in additional specific parameters.
     *
     * Read methods are not required to be thread safe. However, it is required (and must be documented by implementation)
     * that write methods and the connection string read method are thread-safe. The rationale is that performing default read use cases
     * safely will be the responsibility of the consumer, while configuratoin writing and connection string encryption are
     * fundamental to the manager itself.
    */
    public interface IConfigurationManager
    {

        /// <summary>
        /// Convenience method for directly acquiring a configured setting value for a given key
        /// </summary>
        /// <param name="key">config key</param>
        /// <remarks>Retrieved from AppSetting Elements</remarks>
        /// <returns>value for config setting</returns>
        string GetSetting(string key);
        /// <summary>
        /// Performs a write operation to all configuration providers to set a given setting
        /// </summary>
        /// <param name="key">config key</param>
        /// <param name="value">config value</param>
        /// <returns>true if setting was successfully saved, false otherwise</returns>
        bool SaveSetting(string key, string value);

        /// <summary>
        /// Configuration convenience method for acquiring a decrypted connection string value for a given key
        /// if key is not found or value is empty, empty is returned
        /// 
        /// </summary>
        /// <param name="key">config key</param>
        /// <returns>decrypted string given key</returns>
        string GetConnectionString(string key);
        
        /// <summary>
        /// Attempts to write the encrypted portion of a connection string to all configuration providers
        /// </summary>
        /// <param name="key">The key that is used to store the connectionstring that can be decrypted and retrieved with it</param>
        /// <param name="connectionString">The connectionstring that holds information like the database name and database credentials.</param>
        /// <returns>true if successful, false otherwise</returns>
        bool SaveConnectionString(string key, string connectionString);

        /// <summary>
        /// A cached, generic, string representing the environment that is currently being hosted by the current instance
        /// </summary>
        /// <remarks>
        /// It's possible/likely that end-users will extend this list in their own libraries.
        /// 
        /// Possible values:
        ///      "_DEVELOP" "_QA" "_STAGING" "_PRODUCTION" (if decorated by a local user, this may be prefixed with the user name)
        ///     "ONPREMISE" (meaning that the current node has no affiliation with a cloud service)
        ///     "UNKNOWN" used when not set
        /// </remarks>
        string EnvironmentProfile { get; }

        /// <summary>
        /// Raised when a configuration setting changes, so consumers can refresh values read
        /// earlier.
        /// </summary>
        event EventHandler<SettingChangedEventArgs> SettingChanged;
        /// <summary>
        /// Raised when the hosting topology changes.
        /// </summary>
        event EventHandler<TopologyChangedEventArgs> TopologyChanged;
    }
}
