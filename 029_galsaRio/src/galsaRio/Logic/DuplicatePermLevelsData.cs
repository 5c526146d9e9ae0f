/*
 * Holds the options for copying a named permission level from a source site: whether to override,
 * one of three inheritance behaviours, and the source site, web, type, name and URL. Validate
 * returns an empty list, so every combination of values is accepted.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Runtime.Serialization;
using Belvovan.Core.Logic;
using Belvovan.CommonCore;

namespace galsaRio.Logic
{
    /// <summary>
    /// Store action data for representing & passing to duplicate permission level.
    /// </summary>
    [Serializable]
    public class DuplicatePermLevelsData : ActionDataHolder, IValidatedModel
    {
        /// <summary>
        /// The DataContract and EnumMember attributes let these values serialize by name under data
        /// contract serialization.
        /// </summary>
        [DataContract]
        public enum LevelBehavior
        {
            [EnumMember]
            DoNotBreakInheritance,
            [EnumMember]
            BreakInheritance,
            [EnumMember]
            AddToRootSite
        }
        public bool Override { get; set; }
        public LevelBehavior InheritBehavior { get; set; }
        public string PermissionLevelName { get; set; }
        public string SiteGuid { get; set; }
        public string WebGuid { get; set; }
        public string sourceType { get; set; }
        public string sourceName { get; set; }
        public string sourceUrl { get; set; }
        public List<string> Validate()
        {
            List<string> errors = new List<string>();
            return errors;
        }
    }
}
