namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// A regular expression of a compliance profile as the profile editor holds it; the visibility is set only for new ones.
    /// </summary>
    public class ProfileRegexInfo
    {
        public int RegexId { get; set; }

        public string Name { get; set; }

        public string RegularExpression { get; set; }

        public int? Visibility { get; set; }
    }
}
