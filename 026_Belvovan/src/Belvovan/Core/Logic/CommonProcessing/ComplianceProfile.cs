/*
 * Holds one compliance profile: identifiers, a title, a description, visibility, three threshold
 * strings, a tenant and weighted search terms. It can be built empty, parsed from a JSON object,
 * or copied from another profile. Both non-empty constructors set Visibility to "0" when TenantId
 * is "1". Every field starts as an empty string or an empty list, so unset values are never null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Belvovan.Core.Logic.CommonProcessing
{
    public class ComplianceProfile
    {
        private string _ProfileId = "";
        private string _Title = "";
        private string _Description = "";
        private string _Visibility = "";
        private string _MildThreshold = "";
        private string _ModerateThreshold = "";
        private string _SevereThreshold = "";
        private string _TenantId = "";
        private List<ComplianceProfileTerms> _SearchTerms = new List<ComplianceProfileTerms>();

        public ComplianceProfile()
        {
            _ProfileId = "";
            _Title = "";
            _Description = "";
            _Visibility = "";
            _MildThreshold = "";
            _ModerateThreshold = "";
            _SevereThreshold = "";
            _TenantId = "";
            _SearchTerms = new List<ComplianceProfileTerms>();
        }

        public ComplianceProfile(JObject profileObject)
        {
            // Copying into an OrdinalIgnoreCase dictionary lets "profileid" match "ProfileId". A
            // missing key throws KeyNotFoundException, and a JSON null value throws at ToString.
            Dictionary<string, object> profileDictionary = new Dictionary<string, object>(profileObject.ToObject<IDictionary<string, object>>(),
                    StringComparer.OrdinalIgnoreCase);
            // ProfileThresholds must be present as a JSON object. An empty object leaves all three
            // thresholds as "".
            Dictionary<string, object> profileThersholdDictionary = new Dictionary<string, object>(profileObject["ProfileThresholds"].
                    ToObject<IDictionary<string, object>>(), StringComparer.OrdinalIgnoreCase);
            _ProfileId = profileDictionary["ProfileId"].ToString();
            _Title = profileDictionary["Title"].ToString();
            _Description = profileDictionary["Description"].ToString();
            _TenantId = profileDictionary["TenantId"].ToString();
            _Visibility = profileDictionary["Visibility"].ToString();
            // Tenant "1" overrides the Visibility given in the input.
            if (_TenantId == "1")
            {
                _Visibility = "0";
            }
            // Once any threshold key exists, all of Mild, Moderate and Severe are required. With
            // only Mild present, reading Moderate throws.
            if (profileThersholdDictionary.Count > 0)
            {
                _MildThreshold = profileThersholdDictionary["Mild"].ToString();
                _ModerateThreshold = profileThersholdDictionary["Moderate"].ToString();
                _SevereThreshold = profileThersholdDictionary["Severe"].ToString();
            }
            _SearchTerms = new List<ComplianceProfileTerms>();
            // The cast requires ProfileSearchTerms to be a JSON array of objects. Each element
            // becomes one term, kept in array order.
            foreach (JObject item in (JArray)profileDictionary["ProfileSearchTerms"])
            {
                // Term keys are matched with culture-aware ignore-case, so the "TITLE" lookup also
                // finds "Title".
                Dictionary<string, object> searchTermdcitionary = new Dictionary<string, object>(item.ToObject<IDictionary<string, object>>(),
                    StringComparer.CurrentCultureIgnoreCase);
                ComplianceProfileTerms profileTermObject = new ComplianceProfileTerms();
                // Convert.ToInt32 accepts a JSON integer, which arrives boxed as a long, or a
                // numeric string such as "12".
                profileTermObject.Id = Convert.ToInt32(searchTermdcitionary["SubQuestionId"]);
                profileTermObject.Title = searchTermdcitionary["TITLE"].ToString();
                profileTermObject.Weight = searchTermdcitionary["Weight"].ToString();
                _SearchTerms.Add(profileTermObject);
            }
        }

        /// <summary>
        /// Copies another profile and re-applies the tenant "1" visibility rule to the copied
        /// values.
        /// </summary>
        public ComplianceProfile(ComplianceProfile profileObject)
        {
            _ProfileId = profileObject.ProfileId;
            _Title = profileObject.Title;
            _Description = profileObject.Description;
            _TenantId = profileObject.TenantId;
            _Visibility = profileObject.Visibility;
            if (_TenantId == "1")
            {
                _Visibility = "0";
            }
            _MildThreshold = profileObject.MildThreshold;
            _ModerateThreshold = profileObject.ModerateThreshold;
            _SevereThreshold = profileObject.SevereThreshold;
            // Builds a new list of new term objects, so edits to the copy's terms do not reach the
            // source profile.
            _SearchTerms = new List<ComplianceProfileTerms>();
            foreach (ComplianceProfileTerms item in profileObject.SearchTerms)
            {
                _SearchTerms.Add(new ComplianceProfileTerms { Id = item.Id, Title = item.Title, Weight = item.Weight });
            }
        }

        public string ProfileId
        {
            get { return _ProfileId; }
            set { _ProfileId = value; }
        }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public string Visibility
        {
            get { return _Visibility; }
            set { _Visibility = value; }
        }

        public string MildThreshold
        {
            get { return _MildThreshold; }
            set { _MildThreshold = value; }
        }

        public string ModerateThreshold
        {
            get { return _ModerateThreshold; }
            set { _ModerateThreshold = value; }
        }

        public string SevereThreshold
        {
            get { return _SevereThreshold; }
            set { _SevereThreshold = value; }
        }

        public string TenantId
        {
            get { return _TenantId; }
            set { _TenantId = value; }
        }

        public List<ComplianceProfileTerms> SearchTerms
        {
            get { return _SearchTerms; }
            set { _SearchTerms = value; }
        }
    }
}
