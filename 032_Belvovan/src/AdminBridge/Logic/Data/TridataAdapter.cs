namespace Belvovan.AdminBridge.Logic.Data
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Tri-state setting event argument
    /// </summary>
    public class TriStateSettingEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the tri-state setting list.
        /// </summary>
        public List<TriStateSetting> TriStateSettings { get; set; }

        /// <summary>
        /// Initializes a new instance of the TriStateSettingEventArgs class.
        /// </summary>
        /// <param name="settings">Settings.</param>
        public TriStateSettingEventArgs(List<TriStateSetting> settings)
        {
            this.TriStateSettings = settings;
        }
    }


    /// <summary>
    /// Represents tri-state setting status
    /// </summary>
    public class TriStateSetting : IEquatable<TriStateSetting>
    {
        public string Key { get; set; }
        public bool? Value { get; set; }

        public TriStateSetting()
        {
        }

        public TriStateSetting(string key, bool? value)
        {
            this.Key = key;
            this.Value = value;
        }


        /// <summary>
        /// Equality by this method ignores key case and Value, so "A"/true equals "a"/null; a null
        /// Key on either side throws.
        /// </summary>
        public bool Equals(TriStateSetting other)
        {
            return this.Key.ToLower() == other.Key.ToLower();
        }

        /// <summary>
        /// The object overload and the hash code keep reference equality, so hashed collections and
        /// object comparisons do not use the case-insensitive key match.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
