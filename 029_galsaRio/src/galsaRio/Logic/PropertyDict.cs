/*
 * A string-to-object dictionary whose indexer returns null for a missing key instead of throwing,
 * and ignores null assignments.
 */
using System;
using System.Collections.Generic;

namespace galsaRio.Logic
{
     [Serializable]
    public class PropertyDict : Dictionary<string, object>
    {
        /// <summary>
        /// Declared with new, this hides the base indexer rather than overriding it, so calls
        /// through a Dictionary&lt;string, object&gt; reference still throw on a missing key.
        /// Assigning null leaves any existing value for that key in place.
        /// </summary>
        public new object this[string key]
        {
            get
            {
                object returnValue = null;
                if (TryGetValue(key, out returnValue))
                {
                    return returnValue;
                }
                return null;
            }
            set
            {
                if (value == null) return;
                base[key] = value;
            }
        }
    }
}
