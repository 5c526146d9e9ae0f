// Stand-in for the licence vendor's SDK: named values kept in one string (Value), as XML
// <values><v n="name">value</v></values>. Load reads the string given to the constructor; Value always
// gives the values as they stand. The secure flag is kept; values are not encrypted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Brabefen.Licensing.Storage
{
    public class StringDataStorage : IDataStorage, IDisposable
    {
        private readonly bool _secure;
        private readonly string _initial;
        private Dictionary<string, string> _values = new Dictionary<string, string>();
        private bool _changed;

        public StringDataStorage(bool secure) : this(secure, null)
        {
        }

        public StringDataStorage(bool secure, string value)
        {
            _secure = secure;
            _initial = value;
        }

        public bool Exists
        {
            get { return !string.IsNullOrEmpty(_initial) || _values.Count > 0; }
        }

        public bool Changed
        {
            get { return _changed; }
        }

        public string Value
        {
            get
            {
                return new XElement("values", _values.Select(p => new XElement("v", new XAttribute("n", p.Key), p.Value))).ToString(SaveOptions.DisableFormatting);
            }
        }

        public void Load()
        {
            _values = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(_initial))
            {
                foreach (XElement v in XElement.Parse(_initial).Elements("v"))
                    _values[(string)v.Attribute("n")] = v.Value;
            }
            _changed = false;
        }

        public string GetValue()
        {
            return Value;
        }

        public string GetValue(string name)
        {
            string value;
            return _values.TryGetValue(name, out value) ? value : null;
        }

        public void SetValue(string name, string value)
        {
            _values[name] = value;
            _changed = true;
        }

        public void Save()
        {
            _changed = false;
        }

        public void Dispose()
        {
        }
    }
}
