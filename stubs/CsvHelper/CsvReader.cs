// Stand-in for CsvHelper.CsvReader: reads delimited records from a text reader and fills objects
// through the configured class maps.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper.Configuration;

namespace CsvHelper
{
    public class CsvReader : IDisposable
    {
        private readonly TextReader reader;
        private readonly CsvConfiguration configuration;
        private string[] header;
        private string[] record;

        public CsvReader(TextReader reader, CsvConfiguration configuration)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            this.reader = reader;
            this.configuration = configuration ?? new CsvConfiguration();
        }

        public string[] CurrentRecord
        {
            get { return record; }
        }

        /// <summary>
        /// Moves to the next record; the header row, when there is one, is read first and kept.
        /// </summary>
        public bool Read()
        {
            if (configuration.HasHeaderRecord && header == null)
            {
                header = ReadRecord();
                if (header == null)
                    return false;
            }
            record = ReadRecord();
            return record != null;
        }

        public T GetRecord<T>() where T : class
        {
            if (record == null)
                throw new InvalidOperationException("Read must be called before GetRecord.");
            CsvClassMap map = configuration.Maps.FirstOrDefault(m => m.ClassType.IsAssignableFrom(typeof(T)));
            T result = Activator.CreateInstance<T>();
            if (map == null)
            {
                foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
                {
                    int index = HeaderIndex(property.Name);
                    if (index >= 0 && index < record.Length)
                        property.SetValue(result, ConvertField(record[index], property.PropertyType, null), null);
                }
                return result;
            }
            foreach (CsvPropertyMap propertyMap in map.PropertyMaps)
            {
                if (propertyMap.IsIgnored)
                    continue;
                int index = propertyMap.FieldIndex >= 0 ? propertyMap.FieldIndex : HeaderIndex(propertyMap.Property.Name);
                if (index < 0 || index >= record.Length)
                    continue;
                object value = ConvertField(record[index], propertyMap.Property.PropertyType, propertyMap.Converter);
                propertyMap.Property.SetValue(result, value, null);
            }
            return result;
        }

        private int HeaderIndex(string name)
        {
            if (header == null)
                return -1;
            return Array.FindIndex(header, h => string.Equals(h, name, StringComparison.OrdinalIgnoreCase));
        }

        private static object ConvertField(string field, Type type, TypeConverter converter)
        {
            if (converter != null)
                return converter.ConvertFrom(null, CultureInfo.CurrentCulture, field);
            if (type == typeof(string))
                return field;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            // In this stub an empty field gives the default of a non-nullable value type, so 0 for
            // an int. CsvHelper's own converters throw a conversion exception on an empty field
            // for such a type.
            if (string.IsNullOrEmpty(field))
                return target == type && type.IsValueType ? Activator.CreateInstance(type) : null;
            return TypeDescriptor.GetConverter(target).ConvertFrom(null, CultureInfo.CurrentCulture, field);
        }

        /// <summary>
        /// One record: fields split at the delimiter; a quoted field may hold the delimiter, line
        /// breaks and doubled quotes.
        /// </summary>
        private string[] ReadRecord()
        {
            string line = reader.ReadLine();
            if (line == null)
                return null;
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool inQuotes = false;
            int i = 0;
            while (true)
            {
                if (i >= line.Length)
                {
                    if (inQuotes)
                    {
                        string next = reader.ReadLine();
                        if (next != null)
                        {
                            // ReadLine drops the line break, so this stub always puts a single \n
                            // where a quoted field spans lines, whatever break the text had.
                            // CsvHelper keeps the break characters as they stand in the text.
                            field.Append('\n');
                            line = next;
                            i = 0;
                            continue;
                        }
                    }
                    fields.Add(field.ToString());
                    break;
                }
                char c = line[i];
                if (inQuotes)
                {
                    if (c == configuration.Quote)
                    {
                        if (i + 1 < line.Length && line[i + 1] == configuration.Quote)
                        {
                            field.Append(c);
                            i++;
                        }
                        else
                            inQuotes = false;
                    }
                    else
                        field.Append(c);
                }
                else if (c == configuration.Quote && field.Length == 0)
                    inQuotes = true;
                else if (c == configuration.Delimiter)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append(c);
                i++;
            }
            return fields.ToArray();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
