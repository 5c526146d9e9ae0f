/*
 * Plain data for a file scan result and its nested sub-file results; both types carry the same
 * fields, and a top-level result links to its children through the SubFiles list.
 */
using System.Collections.Generic;

namespace CPCACommon
{
    public class FileScanResult
    {
        public string FileID { get; set; }
        public string FileName { get; set; }
        public string Status { get; set; }
        public string SeverityLevel { get; set; }
        public int WeightNumber { get; set; }
        /// <summary>
        /// Search terms are kept as integers, and both lists start as null because nothing here
        /// creates them.
        /// </summary>
        public List<int> SearchTerms { get; set; }
        public List<SubFileScanResults> SubFiles { get; set; }
    }
    public class SubFileScanResults
    {
        public string FileID { get; set; }
        public string FileName { get; set; }
        public string Status { get; set; }
        public string SeverityLevel { get; set; }
        public int WeightNumber { get; set; }
        public List<int> SearchTerms { get; set; }
    }
}
