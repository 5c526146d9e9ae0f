namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// A search term of a compliance profile and its weight in the profile.
    /// </summary>
    public class ComplianceProfileTerms
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Weight { get; set; }
    }
}
