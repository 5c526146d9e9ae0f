namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// A regular expression of a search term as the analysis service stores it.
    /// </summary>
    public class RegexDto
    {
        public int RegexId { get; set; }

        public string Name { get; set; }

        public string RegularExpression { get; set; }

        public int Visibility { get; set; }
    }
}
