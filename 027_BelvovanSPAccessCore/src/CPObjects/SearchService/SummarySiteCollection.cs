using System;

namespace Belvovan.SPAccessCore.CPObjects.SearchService
{
    /// <summary>
    /// Holds information for Site Statistics.
    /// </summary>
    public class SummarySiteCollection
    {
        /// <summary>
        /// Number of sites for site.
        /// </summary>
        public decimal NumberSites { get; set; }

        /// <summary>
        /// Number of lists for site.
        /// </summary>
        public decimal NumberList { get; set; }

        /// <summary>
        /// Number of Fils for site.
        /// </summary>
        public decimal NumberFiles { get; set; }

        /// <summary>
        /// Site id.
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// Initialize Site Statistics collection.
        /// </summary>
        /// <param name="id">Site id.</param>
        public SummarySiteCollection(Guid id)
        {
            // NumberSites starts at 1 to count the root site itself; lists and files start at
            // zero.
            ID = id;
            NumberSites = new decimal(1);
            NumberList = new decimal();
            NumberFiles = new decimal();
        }
    }
}
