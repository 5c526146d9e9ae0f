// Stand-in for CsvHelper.Configuration.CsvClassMap: the property maps of one record type.
using System;
using System.Collections.Generic;

namespace CsvHelper.Configuration
{
    public abstract class CsvClassMap
    {
        private readonly List<CsvPropertyMap> propertyMaps = new List<CsvPropertyMap>();

        public abstract Type ClassType { get; }

        public IList<CsvPropertyMap> PropertyMaps
        {
            get { return propertyMaps; }
        }
    }
}
