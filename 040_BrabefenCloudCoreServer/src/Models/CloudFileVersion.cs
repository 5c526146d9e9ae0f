using System;
using System.Runtime.Serialization;

namespace Brabefen.Cloud.Core.Server.Models
{
    /// <summary>
    /// CloudFileVersion represents a version of a CloudFile
    /// </summary>
    [DataContract]
    public class CloudFileVersion : CloudFile
    {
        private string _version = null;
        /// <summary>
        /// version string identification of the corresponding CloudFile
        /// </summary>
        [DataMember]
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Reset CloudFileVersion to default properties
        /// </summary>
        public new void Reset()
        {
            // Base state is cleared first, and then the version that the base type does not know
            // about.
            base.Reset();
            _version = null;
        }

        /// <summary>
        /// Implicit string conversion
        /// </summary>
        /// <param name="file">CloudFileVersion</param>
        public static implicit operator string(CloudFileVersion file)
        {
            // Format slots are out of argument order: {3} is the version and {2} the size. The
            // name is only shown in brackets when it differs from the id, for example "File a1
            // (report) Version 2 (size 10 bytes)".
            return string.Format("{0} {1} Version {3} (size {2} bytes)", file.ResourceType,
                                                                        file.Id + (file.Name != file.Id ? " (" + file.Name + ")" : string.Empty),
                                                                        file.Size,
                                                                        file.Version);
        }

        /// <summary>
        /// Returns a string representation of the CloudFileVersion
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses the implicit conversion so ToString and string assignment always give the same
            // text.
            return (string)this;
        }
    }
}
