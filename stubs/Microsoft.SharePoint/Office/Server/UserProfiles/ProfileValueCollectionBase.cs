// Stand-in for Microsoft.Office.Server.UserProfiles.ProfileValueCollectionBase: the values of one profile
// property.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Server.UserProfiles
{
    public abstract class ProfileValueCollectionBase : IEnumerable
    {
        private readonly List<object> values = new List<object>();

        protected ProfileValueCollectionBase(object value)
        {
            if (value != null) values.Add(value);
        }

        public object Value { get { return values.Count == 0 ? null : values[0]; } }

        public int Count { get { return values.Count; } }

        public IEnumerator GetEnumerator()
        {
            return values.GetEnumerator();
        }

        public override string ToString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }
    }
}
