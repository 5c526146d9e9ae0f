/*
 * Builds a tree of named nodes. The abstract xcNode fixes name, value and type at construction and
 * leaves only ImageUrl writable. xcNodeElement keeps an ordered child list that Add appends to and
 * enumeration yields. xcNodeExpandeInfo is event data carrying a value and a level string.
 */
using System;
using System.Collections.Generic;

namespace galsaRio.Logic
{
    public class xcNodeExpandeInfo : EventArgs
    {
        private object value;
        private string type;

        public object Value
        {
            get { return value; }
        }
        /// <summary>
        /// Returns the typeLevel passed to the constructor, which is stored in the field named
        /// type.
        /// </summary>
        public string Level
        {
            get { return type; }
        }

        public xcNodeExpandeInfo(object value, string typeLevel)
        {
            this.value = value;
            this.type = typeLevel;
        }
    }

    public abstract class xcNode
    {
        private string name;
        private string type;
        private object value;
        private string imageUrl;

        /// <summary>
        /// Each subclass decides where the child is kept; xcNodeElement appends it to its list.
        /// </summary>
        public abstract void Add(xcNode childElement);

        public string Name
        {
            get { return name; }
        }
        public string Type
        {
            get { return type; }
        }

        public object Value
        {
            get { return value; }
        }
        public string ImageUrl
        {
            get { return imageUrl; }
            set { imageUrl = value; }
        }

        public xcNode(string nameElement, object valueElement, string typeElement)
        {
            this.name = nameElement;
            this.value = valueElement;
            this.type = typeElement;
        }

    }

    public class xcNodeElement : xcNode, IEnumerable<xcNode>
    {
        private List<xcNode> childNodes = new List<xcNode>();


        public xcNodeElement(string nameElement, object valueElement, string typeElement)
            : base(nameElement, valueElement, typeElement)
        {

        }

        /// <summary>
        /// Yields children in the order Add received them, and the empty-list branch ends the
        /// sequence just as the loop would. Adding a child during enumeration makes the List
        /// enumerator throw InvalidOperationException.
        /// </summary>
        public System.Collections.Generic.IEnumerator<xcNode> GetEnumerator()
        {
            if (childNodes.Count == 0)
            {
                yield break;
            }
            else
            {
                foreach (xcNode childnode in childNodes)
                {
                    yield return childnode;
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }


        /// <summary>
        /// There is no null or duplicate check, so the same node can be added more than once and is
        /// then yielded each time.
        /// </summary>
        public override void Add(xcNode childElement)
        {
            childNodes.Add(childElement);
        }
    }
}
