/*
 * Serializable description of a comment as an ILocation; every property but IsContainer is a data
 * member.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brabefen.Cloud.Core.Interfaces;
using Brabefen.Cloud.Core.Interfaces.Constants;

namespace Brabefen.Cloud.Core.Server.Models
{
    /// <summary>
    /// A comment on a cloud resource.
    /// </summary>
    [DataContract]
    public class CloudComment : ILocation
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }
        /// <summary>
        /// Fixed false and not a data member, so it is never serialized and no deserialized value
        /// can change it.
        /// </summary>
        public bool IsContainer { get { return false; } }
        [DataMember] public PlatformType Platform { get; set; }
        [DataMember] public PlatformResourceType ResourceType { get; set; }
        [DataMember] public List<string> ParentReference { get; set; }
        [DataMember] public string ResourceUrl { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public DateTime? Created { get; set; }
    }
}
