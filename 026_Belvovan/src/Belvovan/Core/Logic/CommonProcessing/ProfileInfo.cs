using System.Collections.Generic;

namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// A compliance profile as it is sent to the analysis service to be created or updated.
    /// </summary>
    public class ProfileInfo
    {
        public int ProfileID { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public Dictionary<string, int> ProfileThresholds { get; set; }

        public List<ProfileSubQuestionInfo> ProfileSearchTerms { get; set; }

        public List<ProfileRegexInfo> ProfileRegex { get; set; }

        public List<TagInfo> ProfileTags { get; set; }

        public int SearchTermCount { get; set; }

        public int RegexCount { get; set; }

        public int Visibility { get; set; }

        public bool IsNewProfile { get; set; }
    }
}
