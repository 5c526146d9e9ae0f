/*
 * Base of a serializable manifest tree whose nodes link to their parent and offer a depth-first
 * walk over everything beneath them. AllChildren gathers an element's direct children by testing
 * its runtime type against the Manifest, ManifestContainer, ManifestLeaf and ManifestComment
 * types. Descendants feeds those lists through a stack to yield the element itself followed by all
 * nodes below it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brabefen.Cloud.Core.Interfaces;
using Brabefen.Cloud.Core.Server.Interfaces.Models;

namespace Brabefen.Cloud.Core.Server.Interfaces {
    /// <summary>
    /// IsReference keeps object identity when serializing, so a node and the Parent link pointing
    /// back to it can be written without endless nesting.
    /// </summary>
    [DataContract(IsReference=true)]
    public abstract class ManifestElement
    {
        protected ManifestElement()
        {
        }

        public ManifestElement Parent
        {
            get { return _parent; }
            internal set { _parent = value; }
        }

        [DataMember]
        public string LocationId { get; set; }

        [DataMember]
        public ILocation Entity { get; set; }

        public ConcurrentDictionary<string, string> ExtensionData
        {
            get { return _extensionData; }
        }

        /// <summary>
        /// Each type test is independent and adds to one list. A manifest contributes its Root when
        /// that is not null. A container contributes its Children values, a leaf its Versions
        /// followed by its Comments, and a comment its Replies values.
        /// </summary>
        private IEnumerable<ManifestElement> AllChildren(ManifestElement parentElement)
        {
            Manifest manifest = parentElement as Manifest;
            List<ManifestElement> children = new List<ManifestElement>();
            if (manifest != null)
            {
                if (manifest.Root != null)
                {
                    children.Add(manifest.Root);
                }
            }

            ManifestContainer folder = parentElement as ManifestContainer;
            if (folder != null)
            {
                foreach (var child in folder.Children)
                {
                    children.Add(child.Value);
                }
            }

            ManifestLeaf leaf = parentElement as ManifestLeaf;
            if (leaf != null)
            {
                foreach (var version in leaf.Versions)
                {
                    children.Add(version);
                }
                foreach (var comment in leaf.Comments)
                {
                    children.Add(comment);
                }
            }

            ManifestComment comment1 = parentElement as ManifestComment;
            if (comment1 != null)
            {
                foreach (var reply in comment1.Replies)
                {
                    children.Add(reply.Value);
                }
            }
            return children;
        }

        /// <summary>
        /// The walk is lazy and follows child links only, never Parent. For example, a leaf with
        /// versions V1 and V2 and comment C1 yields the leaf, then C1 and its replies, then V2,
        /// then V1, because the last child pushed is the first popped.
        /// </summary>
        public IEnumerable<ManifestElement> Descendants()
        {
            Stack<ManifestElement> stack = new Stack<ManifestElement>();
            stack.Push(this);

            while (stack.Count > 0)
            {
                var thisElement = stack.Pop();
                yield return thisElement;

                foreach (var child in AllChildren(thisElement))
                {
                    stack.Push(child);
                }
            }
        }

        /// <summary>
        /// The field, not the Parent property, is the serialized member, so the link survives a
        /// round trip although its setter is internal.
        /// </summary>
        [DataMember]
        private ManifestElement _parent;

        [DataMember]
        private ConcurrentDictionary<string, string> _extensionData = new ConcurrentDictionary<string, string>();
    }
}
