// Stand-in for Microsoft.SharePoint.WebControls.PickerEntity: one entry of a people picker, typed or
// resolved against the farm's users.
using System;
using System.Collections;
using Microsoft.SharePoint.Administration.Claims;

namespace Microsoft.SharePoint.WebControls
{
    [Serializable]
    public class PickerEntity
    {
        private readonly Hashtable entityData = new Hashtable();
        private readonly ArrayList multipleMatches = new ArrayList();

        public string Key { get; set; }
        public string DisplayText { get; set; }
        public string Description { get; set; }
        public string EntityType { get; set; }
        public bool IsResolved { get; set; }
        public Hashtable EntityData { get { return entityData; } }
        /// <summary>The candidates when the typed text matched more than one user.</summary>
        public ArrayList MultipleMatches { get { return multipleMatches; } }
        /// <summary>The user's claim, when the web application signs in with claims.</summary>
        public SPClaim Claim { get; set; }
    }
}
