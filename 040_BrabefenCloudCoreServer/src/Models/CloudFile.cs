/*
 * Serializable description of a file as an ILocation, with size, dates and authors, plus a
 * Properties map that is not serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brabefen.Cloud.Core.Interfaces;
using Brabefen.Cloud.Core.Interfaces.Constants;

namespace Brabefen.Cloud.Core.Server.Models
{
    /// <summary>
    /// A file on a cloud platform.
    /// </summary>
    [DataContract]
    public class CloudFile : ILocation, IAutoProperties
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }
        /// <summary>
        /// Virtual, unlike in the other models, so a subclass can report itself as a container; it
        /// is not a data member.
        /// </summary>
        public virtual bool IsContainer { get { return false; } }
        [DataMember] public PlatformType Platform { get; set; }
        [DataMember] public PlatformResourceType ResourceType { get; set; }
        [DataMember] public List<string> ParentReference { get; set; }
        [DataMember] public string ResourceUrl { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public DateTime? Created { get; set; }
        [DataMember] public DateTime? LastModified { get; set; }
        [DataMember] public long Size { get; set; }
        [DataMember] public string CreatedBy { get; set; }
        [DataMember] public string ModifiedBy { get; set; }
        /// <summary>
        /// Callers see it as read-only, but the instance is a mutable Dictionary created with the
        /// object and kept for its whole life.
        /// </summary>
        public IReadOnlyDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Reset CloudFile to default properties
        /// </summary>
        public void Reset()
        {
            // Platform and Properties are left as they are, and ResourceType becomes Unknown
            // rather than its default, so a reset object keeps its platform.
            Id = null;
            Name = null;
            ResourceType = PlatformResourceType.Unknown;
            ParentReference = null;
            ResourceUrl = null;
            IsDeleted = false;
            Created = null;
            LastModified = null;
            Size = 0;
            CreatedBy = null;
            ModifiedBy = null;
        }
    }
}
