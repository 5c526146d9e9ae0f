/*
 * Holds one rule: a Guid id, a name, an int creator id, a details string for each of the mild,
 * moderate and severe levels, and a status string.
 */
using System;

namespace galsaRio.Logic
{
    [Serializable]
    public class PIIProfileRules
    {
        public Guid cpPiiRuleId { get; set; }
        public string RuleName { get; set; }
        public int CreatedBy { get; set; }
        public string MildLevelActionDetails { get; set; }
        public string ModerateLevelActionDetails { get; set; }
        public string SevereLevelActionDetails { get; set; }
        public string Status { get; set; }
    }
}
