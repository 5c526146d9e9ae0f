using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brabefen.Cloud.Core.Server.Storage
{
    /// <summary>
    /// ColumnAttribute
    /// </summary>
    public class ColumnAttribute : Attribute
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the column name.
        /// </summary>
        public string ColumnName { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnAttribute" /> class.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        public ColumnAttribute(string columnName)
        {
            ColumnName = columnName;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Gets the name of the column.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>Retruns a string representing the db table's column name</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static string GetColumnName(PropertyInfo item)
        {
            return ColumnAttribute.GetColumnName(item, false);
        }

        /// <summary>
        /// Gets the name of the column.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="renameKeyProperties">if set to <c>true</c> [rename key properties].</param>
        /// <returns>
        /// Retruns a string representing the db table's column name
        /// </returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static string GetColumnName(PropertyInfo item, bool renameKeyProperties)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            string columnName = item.Name;

            // Both ignore markers are looked up, inherited ones included, because either makes the
            // property absent from storage.
            var ignoreInt = item.GetCustomAttribute(typeof(InternalStorageIgnore), true) as InternalStorageIgnore;
            var ignoreExt = item.GetCustomAttribute(typeof(StorageIgnore), true) as StorageIgnore;

            if (ignoreInt != null ||
                ignoreExt != null)
            {
                // Ignored properties throw instead of returning a name, so callers must filter
                // them out before asking for a column.
                throw new ArgumentNullException("item", string.Format("Property {0} does not exist in the storage layer", columnName));
            }

            var overrideColumnAttribute = item.GetCustomAttribute(typeof(ColumnAttribute), true) as ColumnAttribute;

            // An explicit column name replaces the property name, but key renaming below can still
            // override it.
            if (overrideColumnAttribute != null)
                columnName = overrideColumnAttribute.ColumnName;

            if (renameKeyProperties)
            {
                // The row key marker takes precedence, so a property that has it and is named
                // Tenant maps to RowKey.
                if (item.GetCustomAttributes(typeof(AzureTableRowKeyAttribute), true).Count() > 0)
                {
                    columnName = "RowKey";
                }
                else if (item.Name == "Tenant")
                {
                    columnName = "PartitionKey";
                }
            }

            return columnName;
        }
        #endregion
    }

    /// <summary>
    /// PropertyAliasAttribute
    /// </summary>
    public class PropertyAliasAttribute : Attribute
    {
        #region Private Members

        List<string> _propertyAliases;

        #endregion

        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="propertyAliases">comma delimeted list of property internal names which could have used this property</param>
        public PropertyAliasAttribute(string propertyAliases)
        {
            // The split keeps empty entries, so trailing commas add empty aliases after trimming.
            string[] arrayOfAliases = propertyAliases.Split(new char[] { ',' }); ;

            if (_propertyAliases == null)
                _propertyAliases = new List<string>();

            foreach (string property in arrayOfAliases)
            {
                // Each alias is trimmed so "a, b" matches "b"; the lookup is then exact and case
                // sensitive.
                _propertyAliases.Add(property.Trim());
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// does this alias list contain this alias?
        /// </summary>
        /// <param name="propertyAlias">alias to check for</param>
        /// <returns>bool</returns>
        public bool ContainsPropertyAlias(string propertyAlias)
        {
            // List lookup is linear in the number of aliases and uses ordinal string equality.
            return _propertyAliases.Contains(propertyAlias);
        }

        #endregion
    }

    /// <summary>
    /// InternalStorageIgnore attribute
    /// </summary>
    class InternalStorageIgnore : Attribute { }

    /// <summary>
    /// StorageIgnore attribute
    /// </summary>
    public class StorageIgnore : Attribute { }
}
