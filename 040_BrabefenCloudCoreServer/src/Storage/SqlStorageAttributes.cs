using System;

namespace Brabefen.Cloud.Core.Server.Storage
{
    /// <summary>
    /// SqlKeyAttribute
    /// </summary>
    public class SqlKeyAttribute : Attribute { }

    /// <summary>
    /// SqlTableAttribute
    /// </summary>
    public class SqlTableAttribute : Attribute
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTableAttribute"/> class.
        /// </summary>
        /// <param name="tableName">Name of the column.</param>
        public SqlTableAttribute(string tableName)
        {
            // The name is stored exactly as given, with no validation.
            TableName = tableName;
        }
        #endregion
    }

    /// <summary>
    /// SqlReadOnlyAttribute
    /// </summary>
    public class SqlReadOnlyAttribute : Attribute { }
}
