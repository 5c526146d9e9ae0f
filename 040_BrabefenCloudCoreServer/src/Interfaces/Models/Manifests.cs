/*
 * Builds a serializable tree of manifest elements. A Manifest points at one root; containers hold
 * children, leaves hold versions and comments, and comments hold replies, each collection keyed by
 * the element's LocationId. Every Add method sets the child's Parent to its new owner and every
 * Remove method clears it, so back-links follow membership. ToXml and FromXml run the whole tree
 * through one shared DataContractSerializer. The KnownType list names the runtime types that may
 * appear in ManifestElement-typed members.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Brabefen.Cloud.Core.Interfaces;
using Brabefen.Cloud.Core.Server.Models;
using System.IO;

namespace Brabefen.Cloud.Core.Server.Interfaces.Models
{
    [DataContract, KnownType(typeof(ManifestContainer)),
     KnownType(typeof(ManifestLeaf)), KnownType(typeof(ManifestComment)), KnownType(typeof(ManifestVersion)),
     KnownType(typeof(Core.Server.Models.CloudFolder)), KnownType(typeof(Core.Server.Models.CloudFile)),
     KnownType(typeof(Core.Server.Models.CloudUser)), KnownType(typeof(Core.Server.Models.CloudFileVersion)),
     KnownType(typeof(Core.Server.Models.CloudComment)), KnownType(typeof(CloudMailbox))]
    public class Manifest : ManifestElement
    {
        /// <summary>
        /// Built once for the Manifest type and shared by ToXml and FromXml.
        /// </summary>
        [IgnoreDataMember]
        static DataContractSerializer _serializer = new DataContractSerializer(typeof (Manifest));

        [DataMember]
        // The resource at the base of this manifest
        private ManifestElement _root;

        [DataMember]
        public string RelatedResourceType { get; set; }

        [DataMember]
        public string RelatedLocationId { get; set; }

        [DataMember]
        public Guid ConnectionId { get; set; }

        [DataMember]
        public string RouteId { get; set; }

        // A reference to the root element of the tree that this manifest stores
        public ManifestElement Root
        {
            get
            {
                return _root;
            }
            // Setting a non-null root makes this manifest its Parent; setting null clears the root
            // but leaves the old root's Parent unchanged.
            set
            {
                _root = value;
                if (_root != null)
                {
                    _root.Parent = this;
                }
            }
        }

        /// <summary>
        /// Writes to the caller's stream and flushes so buffered XML reaches it; the writer is not
        /// disposed, so the stream stays open for the caller.
        /// </summary>
        public void ToXml(Stream stm)
        {
            XmlWriter writr = XmlWriter.Create(stm);
            _serializer.WriteObject(writr, this);
            writr.Flush();
        }

        /// <summary>
        /// Expects the stream to hold a Manifest as written by ToXml; reading starts at the
        /// stream's current position.
        /// </summary>
        public static Manifest FromXml(Stream xmlStream)
        {
            return (Manifest) _serializer.ReadObject(xmlStream);
        }
    }

    [DataContract(IsReference = true)]
    public class ManifestComment : ManifestElement
    {
        /// <summary>
        /// Replies keyed by each reply's LocationId, so two replies with the same location cannot
        /// coexist.
        /// </summary>
        [DataMember]
        private ConcurrentDictionary<string, ManifestComment> _replies = new ConcurrentDictionary<string, ManifestComment>();

        /// <summary>
        /// loc must be non-null, because its Id is read at once and becomes this comment's key in
        /// any parent collection.
        /// </summary>
        public ManifestComment(ILocation loc)
        {
            Entity = loc;
            LocationId = loc.Id;
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while other threads add or remove replies,
        /// and changes to the copy never reach the tree.
        /// </summary>
        public IReadOnlyDictionary<string, ManifestComment> Replies
        {
            get
            {
                return new Dictionary<string, ManifestComment>(_replies);
            }
        }

        /// <summary>
        /// Parent is set before TryAdd, so a duplicate LocationId returns false but the child's
        /// Parent still points here.
        /// </summary>
        public bool AddReply(ManifestComment child)
        {
            if (child == null)
            {
                return false;
            }
            child.Parent = this;
            return _replies.TryAdd(child.LocationId, child);
        }

        /// <summary>
        /// Removal matches by LocationId, so whatever reply is stored under that ID is removed; the
        /// out value overwrites the local parameter only.
        /// </summary>
        public bool RemoveReply(ManifestComment child)
        {
            if (child == null)
            {
                return false;
            }
            child.Parent = null;
            return _replies.TryRemove(child.LocationId, out child);
        }
    }

    [DataContract(IsReference = true)]
    public class ManifestContainer : ManifestElement
    {
        [DataMember]
        private ConcurrentDictionary<string, ManifestElement> _children = new ConcurrentDictionary<string, ManifestElement>();

        /// <summary>
        /// RelatedLocationId starts as UnknownLocationId until a caller assigns a real related
        /// location.
        /// </summary>
        public ManifestContainer(ILocation loc)
        {
            Entity = loc;
            LocationId = loc.Id;
            RelatedLocationId = UnknownLocationId;
        }

        /// <summary>
        /// Snapshot copy, like Replies: safe to iterate, detached from the live collection.
        /// </summary>
        public IReadOnlyDictionary<string, ManifestElement> Children
        {
            get
            {
                return new Dictionary<string, ManifestElement>(_children);
            }
        }

        /// <summary>
        /// Returns false for null or for a LocationId already present; Parent is set in both of the
        /// non-null cases.
        /// </summary>
        public bool AddChild(ManifestElement child)
        {
            if (child == null)
            {
                return false;
            }
            child.Parent = this;
            return _children.TryAdd(child.LocationId, child);
        }

        public bool RemoveChild(ManifestElement child)
        {
            if (child == null)
            {
                return false;
            }
            child.Parent = null;
            return _children.TryRemove(child.LocationId, out child);
        }

        [DataMember]
        public string RelatedResourceType { get; set; }

        public static readonly String UnknownLocationId = "???";

        [DataMember]
        public string RelatedLocationId { get; set; }
    }

    [DataContract(IsReference = true)]
    public class ManifestLeaf : ManifestElement
    {
        [DataMember]
        public string RelatedResourceType { get; set; }

        [DataMember]
        public string RelatedLocationId { get; set; }

        [DataMember]
        private ConcurrentDictionary<string, ManifestVersion> _versions = new ConcurrentDictionary<string, ManifestVersion>();

        [DataMember]
        private ConcurrentDictionary<string, ManifestComment> _comments = new ConcurrentDictionary<string, ManifestComment>();

        public ManifestLeaf(ILocation loc)
        {
            Entity = loc;
            LocationId = loc.Id;
        }

        /// <summary>
        /// Newest first by CloudFileVersion.Created; versions without an Entity sort as
        /// DateTime.MinValue, so they come last. Sorting is lazy, so a missing Created throws when
        /// the result is enumerated, not when the property is read.
        /// </summary>
        public IEnumerable<ManifestVersion> Versions
        {
            get
            {
                return _versions.Values.OrderByDescending((mv) =>
                {
                    DateTime? dt = new DateTime?(DateTime.MinValue);
                    if (mv.Entity != null)
                    {
                        dt = (mv.Entity as CloudFileVersion).Created;
                        if (!dt.HasValue)
                        {
                            throw new InvalidOperationException("Can't sort Versions list chronologically because of missing Created timestamp value.");
                        }
                    }
                    return dt;
                });
            }
        }

        /// <summary>
        /// Adds a version to this leaf.
        /// </summary>
        /// <param name="child"></param>
        public bool AddVersion(ManifestVersion child)
        {
            if (child == null)
            {
                return false;
            }
            child.Parent = this;
            if (child.Entity == null || string.IsNullOrEmpty((child.Entity as CloudFileVersion).Id) || string.IsNullOrEmpty((child.Entity as CloudFileVersion).Version))
            {
                throw new InvalidOperationException("Cannot add ManifestVersion w/o a populated CloudFileVersion as the Entity payload.");
            }
            return _versions.TryAdd(child.LocationId + (child.Entity as CloudFileVersion).Version, child);
        }

        /// <summary>
        /// Removes a version from this leaf.
        /// </summary>
        /// <param name="child"></param>
        public bool RemoveVersion(ManifestVersion child)
        {
            if (child == null)
            {
                return false;
            }
            child.Parent = null;
            ManifestVersion mv = null;
            return _versions.TryRemove(child.LocationId + (child.Entity as CloudFileVersion).Version, out mv);
        }

        /// <summary>
        /// Oldest first by CloudComment.Created; comments without an Entity sort as
        /// DateTime.MinValue, and a null Created sorts before any date, so both lead the list.
        /// </summary>
        public IEnumerable<ManifestComment> Comments
        {
            get
            {
                return _comments.Values.OrderBy((mc) =>
                {
                    DateTime? dt = new DateTime?(DateTime.MinValue);
                    if (mc.Entity != null)
                    {
                        dt = (mc.Entity as CloudComment).Created;
                    }
                    return dt;
                });
            }
        }

        /// <summary>
        /// Keyed by LocationId alone, so a second comment at the same location returns false; the
        /// Entity must be a CloudComment with a non-empty Id, or the call throws.
        /// </summary>
        public bool AddComment(ManifestComment child)
        {
            if (child == null)
            {
                return false;
            }
            child.Parent = this;
            if (child.Entity == null || string.IsNullOrEmpty((child.Entity as CloudComment).Id))
            {
                throw new InvalidOperationException("Cannot add ManifestComment w/o a populated CloudComment.Id as the Entity payload.");
            }
            return _comments.TryAdd(child.LocationId, child);
        }

        public bool RemoveComment(ManifestComment child)
        {
            if (child == null)
            {
                return false;
            }
            child.Parent = null;
            return _comments.TryRemove(child.LocationId, out child);
        }
    }

    [DataContract(IsReference = true)]
    public class ManifestVersion : ManifestElement
    {
        /// <summary>
        /// loc must be non-null; its Id becomes LocationId, which a leaf combines with the version
        /// string to key this element.
        /// </summary>
        public ManifestVersion(ILocation loc)
        {
            Entity = loc;
            LocationId = loc.Id;
        }
    }
}
