/*
 * Builds an operation description from the attributes of one XML element and answers membership
 * queries against the comma-separated lists it read. The name attribute is required. Page and
 * action default to an empty string, type to null, level to "SITE", and exclusions and
 * levelexclude to empty lists.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace galsaRio.Logic
{
    [Serializable]
    public class CPOperation
    {
        public string Name;
        public string Action;
        public string Page;

        private string actionType;
        public string ActionType
        {
            get { return actionType; }
        }

        public List<string> Exclusions = new List<string>();
        public string Level = "SITE";
        public List<string> LevelExclusions = new List<string>();

        /// <summary>
        /// A null element leaves Name, Page and Action null and everything else at its field
        /// default. A non-null element without a name attribute throws NullReferenceException.
        /// </summary>
        public CPOperation(XmlElement el)
        {
            if (el != null)
            {
                Name = el.Attributes["name"].Value;
                Page = el.Attributes["page"] == null ? "" : el.Attributes["page"].Value;
                Action = el.Attributes["action"] == null ? "" : el.Attributes["action"].Value;
                XmlAttribute attr = el.Attributes["type"];
                if (attr != null)
                {
                    actionType = attr.Value;
                }

                // get exclusions
                if (el.Attributes["exclusions"] != null)
                    Exclusions.AddRange(el.Attributes["exclusions"].Value.Split(','));

                // get level
                if (el.Attributes["level"] != null)
                    Level = el.Attributes["level"].Value;

                // get level exclusions
                if (el.Attributes["levelexclude"] != null)
                    LevelExclusions.AddRange(el.Attributes["levelexclude"].Value.Split(','));
            }
        }

        /// <summary>
        /// Matches exactly and case-sensitively against the split tokens, which are not trimmed:
        /// exclusions="a, b" stores " b", so HasExclusion("b") is false.
        /// </summary>
        public bool HasExclusion(string sExclusion)
        {
            return Exclusions.Contains(sExclusion);
        }

        public bool HasLevelExclusion(string sLevelExclusion)
        {
            return LevelExclusions.Contains(sLevelExclusion);
        }
    }
}
