using System;

namespace Brabefen.Cloud.Core.Server.Storage
{
    /// <summary>
    /// JsonString
    /// </summary>
    public class JsonString
    {
        #region Public Members

        /// <summary>
        /// Value
        /// </summary>
        public string Value;

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        public JsonString() { }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="val">val</param>
        public JsonString(string val)
        {
            Value = val;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>string value</returns>
        public override string ToString()
        {
            // Returns the raw value, which may be null when the parameterless constructor was
            // used.
            return Value;
        }

        #endregion
    }

    /// <summary>
    /// JsonKeyAttribute
    /// </summary>
    public class JsonKeyAttribute : Attribute { }

    /// <summary>
    /// JsonFileAttribute
    /// </summary>
    public class JsonFileAttribute : Attribute { }
}
