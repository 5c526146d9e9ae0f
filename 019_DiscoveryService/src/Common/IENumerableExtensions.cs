/*
 * Reflection-based conversions between typed objects and ADO.NET data. Rows from a SqlDataReader
 * become instances of T by matching column names to property names, and a list can be wrapped as a
 * data reader. Dictionaries of objects become DataTable rows, either in a new table whose columns
 * mirror T's public properties or in an existing table through a map from property names to column
 * names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using DiscoveryService.Framework;

namespace DiscoveryService.Common
{
    public static class IENumerableExtensions
    {
        /// <summary>
        /// The list argument is used only for its runtime type. Its first generic argument is the
        /// type created for each row, so it must be a generic collection such as List&lt;T&gt;. The
        /// reader is read to its end and is not closed here.
        /// </summary>
        public static IEnumerable<T> ConvertFromDataReader<T>(this IEnumerable<T> list, SqlDataReader dr)
        {
            Reflection reflection = new Reflection();
            object data;

            List<object> lstData = new List<object>();

            while (dr.Read())
            {
                data = Activator.CreateInstance(list.GetType().GetGenericArguments()[0]);

                // Each schema row describes one result column. Its first item is the column name,
                // which must match a public property of T or the property lookup fails.
                foreach (DataRow dtRow in dr.GetSchemaTable().Rows)
                {
                    reflection.FillObjectWithProperty(ref data, dtRow.ItemArray[0].ToString(), dr[dtRow.ItemArray[0].ToString()]);
                }

                lstData.Add(data);
            }

            List<T> lstResult = new List<T>();

            foreach (object item in lstData)
            {
                lstResult.Add((T)Convert.ChangeType(item, typeof(T)));
            }

            return lstResult;
        }

        public static GenericListDataReader<T> ConvertToDataReader<T>(this IEnumerable<T> list)
        {
            return new GenericListDataReader<T>(list);
        }

        /// <summary>
        /// Dictionary keys are ignored. Each value becomes one row of a table whose columns are
        /// built by ConvertListToDataTable.
        /// </summary>
        public static DataTable ConvertToDataTable<T>(Dictionary<object,T> list,string dataTableName)
        {
            DataTable dt = ConvertListToDataTable<T>(dataTableName);
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));

            foreach (KeyValuePair<object, T> item in list)
            {
                DataRow row = dt.NewRow();

                foreach (PropertyDescriptor prop in props)
                {
                    // Properties whose type is a two-parameter generic Dictionary are skipped, and
                    // their columns are left unset in the new row.
                    if (prop.PropertyType.Name != "Dictionary`2")
                    {
                        if (prop.PropertyType.FullName == "System.String")
                        {
                            // Non-null strings have their single quotes doubled, so "it's" is
                            // stored as "it''s".
                            if (prop.GetValue(item.Value) == null)
                                row[prop.Name] = prop.GetValue(item.Value);
                            else
                                row[prop.Name] = prop.GetValue(item.Value).ToString().Replace("'", "''");
                        }
                        else
                        {
                            row[prop.Name] = prop.GetValue(item.Value);
                        }
                    }
                }

                dt.Rows.Add(row);
            }
            
            return dt;
        }

        public static DataTable ConvertListToDataTable<T>(string dataTableName)
        {
            DataTable dt = new DataTable(dataTableName);

            Type type = typeof(T);

            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(type);

            foreach (PropertyDescriptor prop in props)
            {
                // Column types come from property types; a nullable property type such as int?
                // is given to the column as its underlying type.
                dt.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }

            return dt;
        }


        /// <summary>
        /// Appends one row per dictionary value to the given table, which is changed in place; the
        /// keys are ignored. Every property of T needs an entry in columnXref naming its target
        /// column, or the lookup throws KeyNotFoundException.
        /// </summary>
        public static void AddObjectToDictionary<T>(Dictionary<Guid, T> list, Dictionary<string, string> columnXref, ref DataTable table)
        {
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));

            foreach (KeyValuePair<Guid, T> item in list)
            {
                DataRow row = table.NewRow();

                foreach (PropertyDescriptor prop in props)
                {
                    // Each property value is traced at verbose level before it is written to the
                    // row.
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Update Poperty {0} Value {1}",prop.Name, prop.GetValue(item.Value)), TraceSwitches.TraverseSiteInfo, true);

                    string columnName = columnXref[prop.Name];
                    row[columnName] = prop.GetValue(item.Value);
                }

                table.Rows.Add(row);
            }
        }

        /// <summary>
        /// Works the same as the Guid-keyed overload, for dictionaries keyed by string.
        /// </summary>
        public static void AddObjectToDictionary<T>(Dictionary<string, T> list, Dictionary<string, string> columnXref, ref DataTable table)
        {
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));

            foreach (KeyValuePair<string, T> item in list)
            {
                DataRow row = table.NewRow();

                foreach (PropertyDescriptor prop in props)
                {
                    Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Update Poperty {0} Value {1}", prop.Name, prop.GetValue(item.Value)), TraceSwitches.TraverseSiteInfo, true);

                    string columnName = columnXref[prop.Name];
                    row[columnName] = prop.GetValue(item.Value);
                }

                table.Rows.Add(row);
            }
        }
        
    }
}
