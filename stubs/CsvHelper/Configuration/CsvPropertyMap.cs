// Stand-in for CsvHelper.Configuration.CsvPropertyMap: which field fills a property, through which
// converter, or that it is not read at all.
using System.ComponentModel;
using System.Reflection;

namespace CsvHelper.Configuration
{
    public class CsvPropertyMap
    {
        public CsvPropertyMap(PropertyInfo property)
        {
            Property = property;
            FieldIndex = -1;
        }

        public PropertyInfo Property { get; private set; }

        public int FieldIndex { get; private set; }

        public bool IsIgnored { get; private set; }

        public TypeConverter Converter { get; private set; }

        public CsvPropertyMap Index(int index)
        {
            FieldIndex = index;
            return this;
        }

        public CsvPropertyMap TypeConverter<T>() where T : TypeConverter, new()
        {
            Converter = new T();
            return this;
        }

        public CsvPropertyMap Ignore()
        {
            IsIgnored = true;
            return this;
        }
    }
}
