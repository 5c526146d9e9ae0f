/*
 * Provides reflection helpers for reading a type's attributes and for converting between lists of
 * objects and DataTables. Conversion works through public instance properties: each one becomes a
 * column in ToDataTable. ToList fills back only those properties whose name and type match a
 * column. Fields are never read or written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;             
using System.Reflection;       
using System.Data.SqlClient;

namespace DiscoveryService.Framework
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Returns the first attribute of type T declared directly on the type, or null if there is
        /// none.
        /// </summary>
        public static T GetAttribute<T>(this Type typeWithAttributes) where T : Attribute
        {
            return typeWithAttributes.GetAttributes<T>().FirstOrDefault();
        }

        /// <summary>
        /// inherit is false, so attributes declared only on a base class are not returned.
        /// </summary>
        public static IEnumerable<T> GetAttributes<T>(this Type typeWithAttributes) where T : Attribute
        {
           var attributes =  Attribute.GetCustomAttributes(typeWithAttributes, typeof(T), false);
            
            // Yields nothing when no attribute matches, so callers get an empty sequence rather
            // than null.
            if(attributes == null || attributes.Length == 0)
                yield break;

              foreach (T typedAttribute in attributes)
                yield return typedAttribute;
        }


        /// <summary>
        /// The table is named after TSource. Each public instance property becomes a column of its
        /// type, with Nullable&lt;T&gt; unwrapped to T, so an int? property yields an Int32 column.
        /// An empty list gives a table with columns and no rows.
        /// </summary>
        public static DataTable ToDataTable<TSource>(this IList<TSource> data)
        {
            DataTable tbl = new DataTable(typeof(TSource).Name);
            PropertyInfo[] props = typeof(TSource).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo prop in props)
            {
                tbl.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }

            foreach (TSource rowItem in data)
            {
                object[] values = new object[props.Length];
                // Values go in the order of props, which matches the order the columns were added
                // above.
                for (int i = 0; i < props.Length; i++)
                {
                    //Set the value of object array using the properties collection.
                    values[i] = props[i].GetValue(rowItem, null);
                }
                tbl.Rows.Add(values);
            }

            return tbl;

        }

    }

    public static class DataTableExtensions
    {


        /// <summary>
        /// Extension to convert List to Data table
        /// </summary>
        /// <typeparam name="TSource">The type of list to convert </typeparam>
        /// <param name="data">The data to convert</param>
        /// <returns>The generated data table</returns>
        public static DataTable ToDataTable<TSource>(this IList<TSource> data)
        {
            // Same conversion as TypeExtensions.ToDataTable, with table name, column order and
            // Nullable unwrapping done identically.
            DataTable tbl = new DataTable(typeof(TSource).Name);
            PropertyInfo[] props = typeof(TSource).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo prop in props)
            {
                tbl.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }

            foreach (TSource rowItem in data)
            {
                object[] values = new object[props.Length];
                for (int i = 0; i < props.Length; i++)
                {
                    //Set the value of object array using the properties collection.
                    values[i] = props[i].GetValue(rowItem, null);
                }
                tbl.Rows.Add(values);
            }

            return tbl;
        }

	/// <summary>
	/// Creates one TSource per row. Properties with no matching column keep whatever the
	/// parameterless constructor sets.
	/// </summary>
	public static List<TSource> ToList<TSource>(this DataTable dataTable) where TSource : new()
	{
            var aDataRows = dataTable.AsEnumerable().ToList();

            var dataList = new List<TSource>();

            //Define what attributes to be read from the class
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;

            //Read Attribute Names and Types
            var objFieldNames = (from PropertyInfo aProp in typeof(TSource).GetProperties(flags)
                select new { Name = aProp.Name, Type = Nullable.GetUnderlyingType(aProp.PropertyType) ?? aProp.PropertyType }).ToList();

            var dataTblFieldNames = (from DataColumn aHeader in dataTable.Columns
                select new { Name = aHeader.ColumnName, Type = aHeader.DataType }).ToList();

            // Intersect compares name and type together. For example, a decimal? Size property
            // matches a Decimal column named Size, but an int Size property does not, and it stays
            // unset.
            var commonFields = objFieldNames.Intersect(dataTblFieldNames).ToList();

            foreach (DataRow dataRow in aDataRows)
            {
                var aTSource = new TSource();
                foreach (var aField in commonFields)
                {
                    PropertyInfo propertyInfos = aTSource.GetType().GetProperty(aField.Name);
                    // DBNull becomes null before the setter is called, so nullable and reference
                    // properties receive null.
                    var value = (dataRow[aField.Name] == DBNull.Value) ? null : dataRow[aField.Name]; //if database field is nullable
                    propertyInfos.SetValue(aTSource, value, null);
                }
                dataList.Add(aTSource);
            }
            return dataList;

	    }
    }

}
