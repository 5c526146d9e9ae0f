// Stand-in for CsvHelper.Configuration.CsvConfiguration: the delimiter, whether a header row comes
// first, and the class maps that bind fields to properties.
using System.Collections.Generic;

namespace CsvHelper.Configuration
{
    public class CsvConfiguration
    {
        private readonly List<CsvClassMap> maps = new List<CsvClassMap>();

        public char Delimiter { get; set; }

        public bool HasHeaderRecord { get; set; }

        public char Quote { get; set; }

        public CsvConfiguration()
        {
            Delimiter = ',';
            Quote = '"';
            HasHeaderRecord = true;
        }

        public void ClassMapping<TMap>() where TMap : CsvClassMap, new()
        {
            maps.Add(new TMap());
        }

        internal IList<CsvClassMap> Maps
        {
            get { return maps; }
        }
    }
}
