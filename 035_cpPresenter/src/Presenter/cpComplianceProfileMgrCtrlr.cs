/*
 * Manages a compliance-profile screen. It loads profiles and search terms, each term with its
 * regular expression. It keeps those lists, and DataTable views built from them, in the inherited
 * Properties store. It lets the view edit, validate, save and delete them through PIICommon.
 * Profile edits depend on call order: CacheOriginalProfileData and SetupProfileSearchTermsForEdit
 * prepare a profile, GetProfileTerms, AddSearchTermsToProfile, RemoveProfileSearchTermsForEdit and
 * ModifyProfileSearchTerm change the working term list, and UpdateProfile saves while
 * ResetProfileListData discards. Validation and store errors collect in ErrorsFound, and
 * GetErrorMessages joins them into one HTML string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;
using cpPresenter.IView;
using CPCACommon;

namespace cpPresenter.Presenter
{
    /// <summary>
    /// Controller for the profile-manager view. Screen state is kept in the inherited Properties
    /// store under keys equal to the property names, not in fields. The view supplies control
    /// values and error-message texts and is asked to set up its controls.
    /// </summary>
    public class cpComplianceProfileMgrCtrlr : xcBaseController
    {
        /// <summary>
        /// The same view handed to the base constructor, kept with its specific type so
        /// GetControlValues, GetPageErrorMessages and InitControls can be called.
        /// </summary>
        private IComplianceProfileMgrView view;
        private const string xcAdminConn = "xcAdmin";

        public cpComplianceProfileMgrCtrlr(IComplianceProfileMgrView iview) : base(iview)
        {
            this.view = iview;
        }

        /// <summary>
        /// Full profile list, loaded in InitializeView and reloaded after each save or delete.
        /// SetupProfileSearchTermsForEdit borrows term lists from its entries, so working edits
        /// show up here until ResetProfileListData puts the snapshot back.
        /// </summary>
        public List<ComplianceProfile> ProfilesList
        {
            get { return (List<ComplianceProfile>)this.Properties["ProfilesList"]; }
            set { this.Properties["ProfilesList"] = value; }
        }

        /// <summary>
        /// Snapshot written by CacheOriginalProfileData and restored into ProfilesList by
        /// ResetProfileListData. It holds its own term objects, so working edits do not reach it.
        /// </summary>
        public ComplianceProfile OriginalProfilesInfo
        {
            get { return (ComplianceProfile)this.Properties["OriginalProfilesInfo"]; }
            set { this.Properties["OriginalProfilesInfo"] = value; }
        }


        /// <summary>
        /// Every search term with its regex. It is the source for available-term tables, term
        /// lookups and the uniqueness checks, and it is reloaded from PIICommon after each term
        /// create, update or delete.
        /// </summary>
        public List<SubQuestionResponseDto> AllSearchTermList
        {
            get { return (List<SubQuestionResponseDto>)this.Properties["AllSearchTermList"]; }
            set { this.Properties["AllSearchTermList"] = value; }
        }

        /// <summary>
        /// Working term list of the profile being edited. SetupProfileSearchTermsForEdit must set
        /// it before the add, remove, modify, available-terms or validation code reads it, since
        /// nothing here creates it on first read.
        /// </summary>
        public List<ComplianceProfileTerms> ProfileSearchTermList
        {
            get { return (List<ComplianceProfileTerms>)this.Properties["ProfileSearchTermList"]; }
            set { this.Properties["ProfileSearchTermList"] = value; }
        }

        /// <summary>
        /// Table form of ProfilesList, rebuilt whenever the list changes. GetProfile filters it by
        /// a string ProfileID column.
        /// </summary>
        public DataTable ProfilesDataTable
        {
            get { return (DataTable)this.Properties["ProfilesDataTable"]; }
            set { this.Properties["ProfilesDataTable"] = value; }
        }

        /// <summary>
        /// Table form of the working term list. UpdateProfile reads the terms to save from this
        /// table, not from ProfileSearchTermList, so each change to the list is followed by a
        /// rebuild of the table.
        /// </summary>
        public DataTable ProfileSearchTermsDataTable
        {
            get { return (DataTable)this.Properties["ProfileSearchTermsDataTable"]; }
            set { this.Properties["ProfileSearchTermsDataTable"] = value; }
        }

        /// <summary>
        /// Table form of AllSearchTermList with an int SubQuestionId column, used by GetTerm.
        /// </summary>
        public DataTable SearchTermsDataTable
        {
            get { return (DataTable)this.Properties["SearchTermsDataTable"]; }
            set { this.Properties["SearchTermsDataTable"] = value; }
        }

        /// <summary>
        /// Regex table built from AllSearchTermList and filtered by its int SearchTermId column in
        /// GetTermRegEx.
        /// </summary>
        public DataTable SearchTermsRegexDataTable
        {
            get { return (DataTable)this.Properties["SearchTermsRegexDataTable"]; }
            set { this.Properties["SearchTermsRegexDataTable"] = value; }
        }


        /// <summary>
        /// Message texts from the view, keyed by name. The getter creates an empty dictionary on
        /// first read, so lookups made before GetResourceMessages still work.
        /// </summary>
        private Dictionary<string, string> ErrorMessagesList
        {
            get
            {
                if (this.Properties["ErrorMessagesList"] == null)
                {
                    this.Properties["ErrorMessagesList"] = new Dictionary<string, string>();
                }
                return (Dictionary<string, string>)this.Properties["ErrorMessagesList"];
            }
            set
            {
                this.Properties["ErrorMessagesList"] = value;
            }
        }

        /// <summary>
        /// Messages gathered by the last action. Both validators replace this list at the start, so
        /// a failed save does not show errors from an earlier run. DeleteProfile and
        /// DeleteSearchTerm only append to whatever is already there.
        /// </summary>
        public List<string> ErrorsFound
        {
            get
            {
                if (this.Properties["ErrorsFound"] == null)
                {
                    this.Properties["ErrorsFound"] = new List<string>();
                }
                return (List<string>)this.Properties["ErrorsFound"];
            }
            set
            {
                this.Properties["ErrorsFound"] = value;
            }
        }

        /// <summary>
        /// Id of the profile in focus, returned as text. The default "-1" is the value the other
        /// methods treat as a new, unsaved profile.
        /// </summary>
        public string CurrentProfileId
        {
            get
            {
                if (this.Properties["CurrentProfileId"] == null)
                {
                    this.Properties["CurrentProfileId"] = "-1";
                }
                return this.Properties["CurrentProfileId"].ToString();
            }
            set
            {
                this.Properties["CurrentProfileId"] = value;
            }
        }

        /// <summary>
        /// An unset value defaults to PIIItemVisibility.Public and reads back through ToString as
        /// that enum member's name. A value assigned through the setter reads back as its own text.
        /// </summary>
        public string CurrentProfileVisibility
        {
            get
            {
                if (this.Properties["CurrentProfileVisibility"] == null)
                {
                    this.Properties["CurrentProfileVisibility"] = PIIItemVisibility.Public;
                }
                return this.Properties["CurrentProfileVisibility"].ToString();
            }
            set
            {
                this.Properties["CurrentProfileVisibility"] = value;
            }
        }

        /// <summary>
        /// Same defaulting as CurrentProfileVisibility, applied to the search term in focus.
        /// </summary>
        public string CurrentSearchTermVisibility
        {
            get
            {
                if (this.Properties["CurrentSearchTermVisibility"] == null)
                {
                    this.Properties["CurrentSearchTermVisibility"] = PIIItemVisibility.Public;
                }
                return this.Properties["CurrentSearchTermVisibility"].ToString();
            }
            set
            {
                this.Properties["CurrentSearchTermVisibility"] = value;
            }
        }

        /// <summary>
        /// Id of the search term in focus. The default "-1" is the id UpdateSearchTerm treats as a
        /// new term.
        /// </summary>
        public string CurrentSearchTermId
        {
            get
            {
                if (this.Properties["CurrentSearchTermId"] == null)
                {
                    this.Properties["CurrentSearchTermId"] = "-1";
                }
                return this.Properties["CurrentSearchTermId"].ToString();
            }
            set
            {
                this.Properties["CurrentSearchTermId"] = value;
            }
        }

        /// <summary>
        /// UpdateSearchTerm converts this value with Convert.ToInt32 when it updates an existing
        /// term. It must therefore hold that term's regex id before the save, and non-numeric text
        /// makes the conversion throw.
        /// </summary>
        public string CurrentSearchTermRegexId
        {
            get
            {
                if (this.Properties["CurrentSearchTermRegexId"] == null)
                {
                    this.Properties["CurrentSearchTermRegexId"] = "-1";
                }
                return this.Properties["CurrentSearchTermRegexId"].ToString();
            }
            set
            {
                this.Properties["CurrentSearchTermRegexId"] = value;
            }
        }

        /// <summary>
        /// Read on every access, never cached. When the TESTPROFILEMNT setting is true,
        /// InitializeView fills the lists with generated data instead of loading them.
        /// </summary>
        public bool TestMode
        {
            get
            {
                return galsaRio.Logic.SNames.IsTrue("TESTPROFILEMNT");
            }
        }

        /// <summary>
        /// Runs only on the first load; on postback the stored lists and tables are left as they
        /// are. The lists are loaded first because every table is built from them. InitControls
        /// comes last so the view binds to tables and messages that already exist.
        /// </summary>
        public void InitializeView(bool isPostBack)
        {
            if (!isPostBack)
            {
                if (TestMode)
                {
                    this.ProfilesList = FillProfileList();
                    this.AllSearchTermList = FillSearchTermList();
                }
                else
                {
                    this.ProfilesList = PIICommon.GetComplianceProfilesList();
                    this.AllSearchTermList = PIICommon.listSearchTerms();
                }
                this.ProfilesDataTable = PIICommon.GetComplianeProfileTable(ProfilesList);
                // Starts as an empty table with no columns until GetProfileTerms, an add or a
                // modify builds the real one.
                this.ProfileSearchTermsDataTable = new DataTable();
                this.SearchTermsDataTable = PIICommon.GetComplianeTermsTable(AllSearchTermList);
                this.SearchTermsRegexDataTable = PIICommon.GetComplianeTermsRegexTable(AllSearchTermList);
                GetResourceMessages();
                this.view.InitControls();
            }
        }

        /// <summary>
        /// Reloads every term from PIICommon, then leaves out the terms already in the working
        /// list. AllSearchTermList is replaced here, but SearchTermsDataTable and
        /// SearchTermsRegexDataTable are not rebuilt.
        /// </summary>
        public DataTable GetUpdatedSearchTermList()
        {
            this.AllSearchTermList = PIICommon.listSearchTerms();
            return GetAvailableSearchTerms(this.CurrentProfileId);
        }

        /// <summary>
        /// Maps the last digit of a test profile number to the first id of its term block. A digit
        /// d from 1 to 9 gives (d - 1) * 10 + 1, and 0 gives 91, so 3 and 23 both start at 21 and
        /// 10 starts at 91. A negative number has a negative remainder and falls through to 0.
        /// </summary>
        private int GetStartPoint(int number)
        {
            switch (number % 10)
            {
                case 0:
                    return 91;
                case 1:
                    return 1;
                case 2:
                    return 11;
                case 3:
                    return 21;
                case 4:
                    return 31;
                case 5:
                    return 41;
                case 6:
                    return 51;
                case 7:
                    return 61;
                case 8:
                    return 71;
                case 9:
                    return 81;
            }
            return 0;
        }
        /// <summary>
        /// Builds 100 generated profiles with ids "1" to "100". Each has the thresholds 11, 31 and
        /// 61, which pass the ordering checks in ValidateProfileData.
        /// </summary>
        private List<ComplianceProfile> FillProfileList()
        {
            List<ComplianceProfile> Profiles = new List<ComplianceProfile>();
            for (int i = 1; i < 101; i++)
            {
                ComplianceProfile profile = new ComplianceProfile();
                profile.ProfileId = i.ToString();
                profile.Title = string.Format("Profile Title {0}", i);
                profile.Description = string.Format("Profile Description {0}", i);
                profile.MildThreshold = "11";
                profile.ModerateThreshold = "31";
                profile.SevereThreshold = "61";
                profile.SearchTerms = new List<ComplianceProfileTerms>();
                // The loop stops before startPoint + 9, so each profile gets nine terms. Profile 3
                // gets ids 21 to 29 and profile 10 gets 91 to 99, all within the 100 ids that
                // FillSearchTermList creates.
                int startPoint = GetStartPoint(i);
                for (int j = startPoint, count = startPoint + 9; j < count; j++)
                {
                    profile.SearchTerms.Add(new ComplianceProfileTerms()
                    {
                        Id = j,
                        Title = string.Format("Term Title {0}", j),
                        Weight = "1"
                    });

                }
                Profiles.Add(profile);
            }
            return Profiles;
        }

        /// <summary>
        /// Builds 100 generated terms with ids 1 to 100. Each is tied to one regex whose RegexId
        /// and SearchTermId equal the term id, so every RegexId is positive and UpdateProfile
        /// includes each regex.
        /// </summary>
        private List<SubQuestionResponseDto> FillSearchTermList()
        {
            List<SubQuestionResponseDto> TermList = new List<SubQuestionResponseDto>();

            for (int i = 1; i < 101; i++)
            {
                SubQuestionResponseDto term = new SubQuestionResponseDto();
                term.SubQuestion = new SubQuestionDto()
                {
                    SubQuestionId = i,
                    Title = string.Format("Term Title {0}", i),
                    Description = string.Format("Term Description {0}", i),
                    Weight = 1,
                    Visibility = (int)PIIItemVisibility.Public
                };
                term.ModelRegex = new ModelRegEx()
                {
                    ModelRegexId = i * i,
                    RegexId = i,
                    Name = string.Format("RegEx {0}", i),
                    RegularExpression = string.Format("Reg Expression {0}", i),
                    SearchTermId = i
                };

                TermList.Add(term);
            }
            return TermList;
        }
        /// <summary>
        /// Copies the matching rows into a new table. CopyToDataTable throws when no row matches,
        /// so the id must be present in ProfilesDataTable.
        /// </summary>
        public DataTable GetProfile(string ProfileId)
        {
            return ProfilesDataTable.AsEnumerable().Where(r => r.Field<string>("ProfileID") == ProfileId).CopyToDataTable();
        }

        /// <summary>
        /// Rebuilds the working-terms table from ProfileSearchTermList and stores it as the table
        /// UpdateProfile will read. SetupProfileSearchTermsForEdit must have prepared the list
        /// first.
        /// </summary>
        public DataTable GetProfileTerms(string ProfileId)
        {
            ProfileSearchTermsDataTable = PIICommon.GetComplianeProfileTermsTable(ProfileId, ProfileSearchTermList);
            return ProfileSearchTermsDataTable;
        }

        /// <summary>
        /// Returns the terms not yet in the working list, matched by id. With terms 1 to 100 and
        /// working ids 21 to 29, the table holds 91 rows. An empty working list skips the filter
        /// and every term is returned.
        /// </summary>
        public DataTable GetAvailableSearchTerms(string ProfileId)
        {

            List<SubQuestionResponseDto> AvailableSearchTermList = AllSearchTermList;
            if (ProfileSearchTermList.Count > 0)
            {
                AvailableSearchTermList = AllSearchTermList.Where(p => !ProfileSearchTermList.Any(p2 => p2.Id == p.SubQuestion.SubQuestionId)).ToList();
            }
            return PIICommon.GetComplianeTermsTable(AvailableSearchTermList);
        }

        /// <summary>
        /// TermId must be numeric and present in SearchTermsDataTable. Convert.ToInt32 throws on
        /// non-numeric text, and CopyToDataTable throws when nothing matches.
        /// </summary>
        public DataTable GetTerm(string TermId)
        {
            int id = Convert.ToInt32(TermId);
            return SearchTermsDataTable.AsEnumerable().Where(r => r.Field<int>("SubQuestionId") == id).CopyToDataTable();
        }

        /// <summary>
        /// Unlike GetTerm, an id with no regex rows gives an empty table that still has the regex
        /// columns, because Clone copies the schema without rows. The caller can bind to it either
        /// way.
        /// </summary>
        public DataTable GetTermRegEx(string TermId)
        {
            int id = Convert.ToInt32(TermId);
            EnumerableRowCollection<DataRow> drRegExList = SearchTermsRegexDataTable.AsEnumerable().Where(r => r.Field<int>("SearchTermId") == id);

            DataTable dtRegExList = new DataTable();
            if (drRegExList != null && drRegExList.Count() > 0)
            {
                dtRegExList = drRegExList.CopyToDataTable();
            }
            else
            {
                dtRegExList = SearchTermsRegexDataTable.Clone();
            }

            return dtRegExList;
        }

        /// <summary>
        /// Profile "-1" starts with an empty list. For any other id, the working list becomes the
        /// profile's own SearchTerms list rather than a copy, so adds and weight changes also alter
        /// the entry in ProfilesList. That is why CacheOriginalProfileData keeps a separate copy
        /// for ResetProfileListData. The id must exist in ProfilesList, because FirstOrDefault
        /// gives null otherwise and the next line reads from it.
        /// </summary>
        public void SetupProfileSearchTermsForEdit(string ProfileId)
        {
            ProfileSearchTermList = new List<ComplianceProfileTerms>();
            if (ProfileId != "-1")
            {
                ComplianceProfile Profile = ProfilesList.Where(p => p.ProfileId == ProfileId).FirstOrDefault();
                ProfileSearchTermList = Profile.SearchTerms;
            }
        }

        /// <summary>
        /// Builds a new filtered list instead of removing in place, so the removal leaves the
        /// profile's stored SearchTerms list unchanged. Ids that are not in the list are ignored,
        /// and an empty list is left as it is.
        /// </summary>
        public void RemoveProfileSearchTermsForEdit(List<int> termIds)
        {
            if (ProfileSearchTermList.Count > 0)
            {
                ProfileSearchTermList = ProfileSearchTermList.Where(p => !termIds.Any(p2 => p2 == p.Id)).ToList();
            }
        }
        /// <summary>
        /// Loads the message dictionary from the view; InitializeView calls it once on first load.
        /// </summary>
        private void GetResourceMessages()
        {
            ErrorMessagesList = view.GetPageErrorMessages();
        }

        /// <summary>
        /// Falls back to a "Message for name not found" text when the key is missing, so the caller
        /// always gets a displayable string.
        /// </summary>
        private string GetResourceMessage(string name)
        {
            string msg = string.Format("Message for {0} not found", name);
            if (ErrorMessagesList.ContainsKey(name))
            {
                msg = ErrorMessagesList[name];
            }
            return msg;
        }
        /// <summary>
        /// Returns an empty string when no errors are recorded; otherwise returns the messages
        /// joined by ConsolidateMessages.
        /// </summary>
        public string GetErrorMessages()
        {
            string error = "";

            //Fetch the error messages
            if (ErrorsFound.Count > 0)
                error = ConsolidateMessages(ErrorsFound);

            return error;

        }

        /// <summary>
        /// Joins the non-empty messages with " &lt;br/&gt; ", turns each newline into &lt;br/&gt;,
        /// drops carriage returns and encodes apostrophes as &amp;#39;. For example, ["Name
        /// required\n", "", "Bad it's"] becomes "Name required&lt;br/&gt; &lt;br/&gt; Bad
        /// it&amp;#39;s". Null and empty entries add nothing, not even a separator.
        /// </summary>
        public string ConsolidateMessages(List<string> msgs)
        {
            StringBuilder result = new StringBuilder();
            foreach (string s in msgs)
                if (!string.IsNullOrEmpty(s))
                {
                    if (result.Length > 0)
                        result.Append(" <br/> ");

                    result.Append(s.Replace("\n", "<br/>").Replace("\r", "").Replace("'", "&#39;"));
                }
            return result.ToString();
        }

        /// <summary>
        /// True when the text has no character outside 0 to 9. "123" gives true, while "12a", "-5"
        /// and "1.5" give false. An empty string gives true because the pattern finds nothing.
        /// </summary>
        public bool IsNumeric(string text)
        {
            Regex re = new Regex("[^0-9]+");
            return !re.IsMatch(text);
        }

        /// <summary>
        /// Fills a fresh ErrorsFound and returns true only when it stays empty. A Standard profile
        /// gets just the cannot-modify message and no other checks. Otherwise the five text fields
        /// are checked for presence first, and the cross-field checks run only when all five are
        /// present.
        /// </summary>
        private bool ValidateProfileData(string ProfileId, string profileName, string profileDescr, string mildThreshold, string moderateThreshold, string severeThreshold, int profileVisibility)
        {
            List<int> nums = new List<int>();

            ErrorsFound = new List<string>();

            if (profileVisibility == (int)PIIItemVisibility.Standard)
            {
                ErrorsFound.Add(xcAdminResources.lblCannotModifyProfile + "\n");

            } else
            {

                if (string.IsNullOrEmpty(profileName))
                {
                    ErrorsFound.Add(xcAdminResources.lblEnterProfileName + "\n");
                }
                if (string.IsNullOrEmpty(profileDescr))
                {
                    ErrorsFound.Add(xcAdminResources.lblEnterProfileDescription + "\n");
                }
                if (string.IsNullOrEmpty(mildThreshold))
                {
                    ErrorsFound.Add(xcAdminResources.lblEnterMildThreshold + "\n");
                }   
                else
                {
                    // Each threshold that is present is converted at once. Text that is not an
                    // integer makes Convert.ToInt32 throw a FormatException instead of adding a
                    // message.
                    nums.Add(Convert.ToInt32(mildThreshold));
                }
                    
                if (string.IsNullOrEmpty(moderateThreshold))
                {
                    ErrorsFound.Add(xcAdminResources.lblEnterModerateThreshold + "\n");
                }
                else
                {
                    nums.Add(Convert.ToInt32(moderateThreshold));
                }
                    
                if (string.IsNullOrEmpty(severeThreshold))
                {
                    ErrorsFound.Add(xcAdminResources.lblEnterSevereThreshold + "\n");
                }
                else
                {
                    nums.Add(Convert.ToInt32(severeThreshold)); 
                  
                }

                // The special-character and duplicate-name checks are chained with else, so the
                // duplicate lookup runs only for a name that StripSpecialCharacterForScmTitle
                // leaves unchanged. The thresholds must rise strictly: 11, 31, 61 passes, while
                // 31, 31, 61 fails the mild check and 11, 61, 61 fails the moderate one.
                if (ErrorsFound.Count == 0)
                {
                    if (!profileName.Equals(PIICommon.StripSpecialCharacterForScmTitle(profileName)))
                    {
                        ErrorsFound.Add(xcAdminResources.ProfileNameSpecialChar + "\n");
                    }
                    else if (PIICommon.CheckProfileExists(profileName, ProfileId)) 
                    {
                        ErrorsFound.Add(xcAdminResources.lblduplicatetemplate+ "\n");
                    }
                    if (Convert.ToInt32(mildThreshold) >= Convert.ToInt32(moderateThreshold))
                    {
                        ErrorsFound.Add(xcAdminResources.lblMildLessThanModerate + "\n");
                    }
                    if (Convert.ToInt32(moderateThreshold) >= Convert.ToInt32(severeThreshold))
                    {
                        ErrorsFound.Add(xcAdminResources.lblModerateLessThanSevere + "\n");
                    }

                    // Any threshold below 1 is rejected even when the ordering holds, for example
                    // 0, 31, 61.
                    if (nums.Any(x => x < 1 || x > int.MaxValue))
                    {
                        ErrorsFound.Add(xcAdminResources.PleaseEnterValidThreshold + "\n");
                    }

                    // A profile must end with at least one term in the working list.
                    if (ProfileSearchTermList.Count == 0)
                    {
                        ErrorsFound.Add(xcAdminResources.PleaseAddAvailableSearchTermToProfile + "\n");
                    }
                    
                }
            }  

            if (ErrorsFound.Count > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each id in terms must be numeric and exist in AllSearchTermList, because the lookup
        /// result is used directly. Weight is set to 1 on the shared AllSearchTermList entry, and
        /// the new profile term gets weight "1". An id already in the working list ends up in it
        /// twice, so callers pass ids from GetAvailableSearchTerms. The table is rebuilt at the end
        /// so UpdateProfile sees the additions, and the method returns true once the loop
        /// completes.
        /// </summary>
        public bool AddSearchTermsToProfile(string profileId, List<string> terms)
        {
            foreach (string strTerm in terms)
            {
                int termId = Convert.ToInt32(strTerm);
                SubQuestionResponseDto st = AllSearchTermList.Where(s => s.SubQuestion.SubQuestionId == termId).FirstOrDefault();
                st.SubQuestion.Weight = 1;
                ProfileSearchTermList.Add(new ComplianceProfileTerms()
                {
                    Id = st.SubQuestion.SubQuestionId,
                    Title = st.SubQuestion.Title,
                    Weight = "1"
                });
            }
            ProfileSearchTermsDataTable = PIICommon.GetComplianeProfileTermsTable(profileId, ProfileSearchTermList);
            return true;
        }

        /// <summary>
        /// Sets the weight text of the matching working term and rebuilds the table. The weight is
        /// stored as given and only converted to int in UpdateProfile, where 0 becomes 1 and
        /// non-numeric text throws. The term id must be in the working list, because FirstOrDefault
        /// gives null otherwise. When the list came from SetupProfileSearchTermsForEdit, the change
        /// also reaches the term object in ProfilesList.
        /// </summary>
        public bool ModifyProfileSearchTerm(string ProfileId, string TermId, string Weight)
        {
            ComplianceProfileTerms st = ProfileSearchTermList.Where(s => s.Id == Convert.ToInt32(TermId)).FirstOrDefault();
            st.Weight = Weight;
            ProfileSearchTermsDataTable = PIICommon.GetComplianeProfileTermsTable(ProfileId.ToString(), ProfileSearchTermList);
            return true;
        }
        /// <summary>
        /// Reads the form from the view, validates it, and then creates the profile (id -1) or
        /// updates it through PIICommon. ProfilesList and ProfilesDataTable are reloaded at the end
        /// whatever the outcome, so a failed save also refreshes the list. Returns false when
        /// validation fails or the store reports an error message.
        /// </summary>
        public bool UpdateProfile(string ProfileId)
        {
            int profileid = Convert.ToInt32(ProfileId);
            string profileName = view.GetControlValues("txtTempName").ToString();
            string profileDescr = view.GetControlValues("txtDescription").ToString();
            Boolean isPublic = Convert.ToBoolean(view.GetControlValues("chkPublic"));
            int profileVisibility = isPublic ? (int)PIIItemVisibility.Public : (int)PIIItemVisibility.Private;
            string mildThreshold = view.GetControlValues("txtMildWeight").ToString();
            string moderateThreshold = view.GetControlValues("txtModerateWeight").ToString();
            string severeThreshold = view.GetControlValues("txtSevereWeight").ToString();

            // For an existing profile whose stored visibility is Standard, validation is given
            // Standard so it refuses the save. The stored value is compared with the enum's number
            // written as text. SingleOrDefault requires the id to appear at most once in
            // ProfilesList.
            if (profileid != -1)
            {
                ComplianceProfile compliancePro = ProfilesList.SingleOrDefault(profile => profile.ProfileId == profileid.ToString());
                if (compliancePro.Visibility == Convert.ToString((int)PIIItemVisibility.Standard))
                {
                    profileVisibility = (int)PIIItemVisibility.Standard;
                }
            }
           
            bool isValid = ValidateProfileData(ProfileId, profileName, profileDescr, mildThreshold, moderateThreshold, severeThreshold, profileVisibility);
            if (isValid)
            {
                List<ProfileSubQuestionInfo> lstProfileSearchTerms = new List<ProfileSubQuestionInfo>();
                List<ProfileRegexInfo> lstRegExTerms = new List<ProfileRegexInfo>();

                // Terms to save are read from the working table, whose SubQuestionId and Weight
                // columns hold strings. Each value is converted to int, so every weight there must
                // be numeric.
                var terms = ProfileSearchTermsDataTable.Rows.Cast<DataRow>().Select(row =>
                            new
                            {
                                Id = Convert.ToInt32(row.Field<string>("SubQuestionId")),
                                weight = Convert.ToInt32(row.Field<string>("Weight"))
                            }).ToList();

                if (terms.Count > 0)
                {
                    foreach (var term in terms)
                    {
                        // Table rows whose id is no longer in AllSearchTermList are skipped. A
                        // weight of 0 is saved as 1, and the "(Private)" tag is removed from
                        // titles before saving.
                        SubQuestionResponseDto sQuestion = AllSearchTermList.FirstOrDefault(s => s.SubQuestion.SubQuestionId == term.Id);
                        if (sQuestion != null)
                        {
                            lstProfileSearchTerms.Add(new ProfileSubQuestionInfo
                            {
                                SubQuestionId = sQuestion.SubQuestion.SubQuestionId,
                                Description = sQuestion.SubQuestion.Description,
                                Title = sQuestion.SubQuestion.Title.Replace("(Private)", ""),
                                Visibility = sQuestion.SubQuestion.Visibility,
                                Weight = term.weight == 0 ? 1 : term.weight
                            });


                            // A term's regex is sent only when its RegexId is positive, so
                            // RegexCount can be lower than SearchTermCount.
                            if (sQuestion.ModelRegex.RegexId > 0)
                            {
                                lstRegExTerms.Add(new ProfileRegexInfo
                                {
                                    RegexId = sQuestion.ModelRegex.RegexId,
                                    Name = sQuestion.ModelRegex.Name.Replace("(Private)", ""),
                                    RegularExpression = sQuestion.ModelRegex.RegularExpression
                                });
                            }
                        }
                    }
                }


                // Thresholds are sent by level name, with None fixed at 0; they have already
                // passed the order checks, for example None 0, Mild 11, Moderate 31, Severe 61.
                Dictionary<string, int> profileThresholds = new Dictionary<string, int>
                {
                    {"None", 0},
                    {"Mild",Convert.ToInt32(mildThreshold)},
                    {"Moderate",Convert.ToInt32(moderateThreshold)},
                    {"Severe",Convert.ToInt32(severeThreshold)}
                };


                // Visibility is taken from the checkbox again here. The Standard value set above
                // only served to make validation refuse, so a profile that reaches this point is
                // saved as Public or Private.
                if (isPublic)
                {
                    profileVisibility = (int)PIIItemVisibility.Public;
                }
                else
                {
                    profileVisibility = (int)PIIItemVisibility.Private;
                }

                // Id -1 marks a new profile both in IsNewProfile and in the create-or-update
                // choice below. The empty lists are filled right after this initializer.
                var profile = new ProfileInfo
                {
                    ProfileID = profileid,
                    Title = profileName,
                    Description = profileDescr,
                    ProfileThresholds = profileThresholds,
                    ProfileSearchTerms = new List<ProfileSubQuestionInfo>(),
                    ProfileRegex = new List<ProfileRegexInfo>(),
                    ProfileTags = new List<TagInfo>(),
                    SearchTermCount = lstProfileSearchTerms.Count,
                    RegexCount = lstRegExTerms.Count,
                    Visibility = profileVisibility,
                    IsNewProfile = profileid == -1

                };
                profile.ProfileSearchTerms.AddRange(lstProfileSearchTerms);
                profile.ProfileRegex.AddRange(lstRegExTerms);

                ProfileInfoReturn retProfile = new ProfileInfoReturn();
                if (profile.ProfileID == -1)
                {
                    retProfile = PIICommon.CreateProfile(profile, "");
                }
                else
                {
                    retProfile = PIICommon.UpdateProfile(profile, "");

                }
                // A store-side error joins ErrorsFound and turns the result false, leaving the
                // working-terms table in place. Only a clean save clears that table.
                if (!string.IsNullOrEmpty(retProfile.ErrorMessage))
                {
                    ErrorsFound.Add(retProfile.ErrorMessage);
                    isValid = false;
                }
                if (isValid)
                {
                    ProfileSearchTermsDataTable = new DataTable();
                }

            }
            ProfilesList = PIICommon.GetComplianceProfilesList();
            ProfilesDataTable = PIICommon.GetComplianeProfileTable(ProfilesList);
            return isValid;
        }

        /// <summary>
        /// An empty or "0" id returns false at once. Otherwise the id must exist in ProfilesList,
        /// because FirstOrDefault gives null and Title is read from it next. A profile whose
        /// Visibility text parses to 0 is refused with a message. Refusals and store errors are
        /// only appended to ErrorsFound; the method still reloads the profile list, clears the
        /// working-terms table and returns true.
        /// </summary>
        public bool DeleteProfile(string ProfileId)
        {
            if (string.IsNullOrEmpty(ProfileId) || ProfileId == "0")
            {
                return false;
            }
            Belvovan.Core.Logic.CommonProcessing.ComplianceProfile profile = ProfilesList.FirstOrDefault(p => p.ProfileId == ProfileId);
            string profileName = profile.Title;

            if (Int32.Parse(profile.Visibility) != 0)
            {
                var ret = PIICommon.DeleteProfile(ProfileId, profileName);
                if (!string.IsNullOrEmpty(ret.ErrorMessage))
                {
                    ErrorsFound.Add(ret.ErrorMessage);
                }
            } else
            {
                ErrorsFound.Add("Can not delete profile " + profile.Title + " with visibility " + profile.Visibility);
            }

            ProfilesList = PIICommon.GetComplianceProfilesList();
            ProfilesDataTable = PIICommon.GetComplianeProfileTable(ProfilesList);
            ProfileSearchTermsDataTable = new DataTable();

            return true;
        }

        /// <summary>
        /// Copies the profile before editing. Scalar fields are copied and each term is rebuilt as
        /// a new object, so weight changes made through the shared working list do not reach the
        /// snapshot. The id must be in ProfilesList, because FindIndex returns -1 otherwise and the
        /// indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public void CacheOriginalProfileData(string ProfileId)
        {
            OriginalProfilesInfo = new ComplianceProfile();

            ComplianceProfile profile = ProfilesList[ProfilesList.FindIndex(x => x.ProfileId == ProfileId)];

            OriginalProfilesInfo.ProfileId = profile.ProfileId;
            OriginalProfilesInfo.Title = profile.Title;
            OriginalProfilesInfo.Description = profile.Description;
            OriginalProfilesInfo.TenantId = profile.TenantId;
            OriginalProfilesInfo.Visibility = profile.Visibility;
            // A profile with TenantId "1" is recorded with visibility "0" whatever its own value.
            // Once ResetProfileListData restores it into ProfilesList, DeleteProfile refuses to
            // delete that entry.
            if (OriginalProfilesInfo.TenantId == "1") 
            {
                OriginalProfilesInfo.Visibility = "0";
            }

            OriginalProfilesInfo.MildThreshold = profile.MildThreshold;
            OriginalProfilesInfo.ModerateThreshold = profile.ModerateThreshold;
            OriginalProfilesInfo.SevereThreshold = profile.SevereThreshold;

            OriginalProfilesInfo.SearchTerms = new List<ComplianceProfileTerms>();
            foreach (ComplianceProfileTerms comterm in profile.SearchTerms)
            {
                OriginalProfilesInfo.SearchTerms.Add(new ComplianceProfileTerms()
                {
                    Id = comterm.Id,
                    Title = comterm.Title,
                    Weight = comterm.Weight
                });
            }
        }

        /// <summary>
        /// Undoes unsaved edits by putting the snapshot back into ProfilesList.
        /// CacheOriginalProfileData must have run for the same id first; otherwise the entry is
        /// replaced by the blank profile left by an earlier reset. Nothing is restored for "-1".
        /// The snapshot is then cleared, the profile table is rebuilt and the working-terms table
        /// is emptied.
        /// </summary>
        public void ResetProfileListData(string ProfileId)
        {
            if (ProfileId != "-1")
            {
                ProfilesList[ProfilesList.FindIndex(x => x.ProfileId == ProfileId)] = OriginalProfilesInfo;
            }

            OriginalProfilesInfo = new ComplianceProfile();
            ProfilesDataTable = PIICommon.GetComplianeProfileTable(ProfilesList);
            ProfileSearchTermsDataTable = new DataTable();
        }


        /// <summary>
        /// Returns an empty list without calling PIICommon when either the expression or the sample
        /// text is null or empty.
        /// </summary>
        public List<string> TestRegexSampleText(string expression, string sampleText)
        {
            List<string> result = new List<string>();
            if (!string.IsNullOrEmpty(expression) && (!string.IsNullOrEmpty(sampleText)))
            {
                result = PIICommon.TestRegex(expression, sampleText);
            }
            return result;
        }

        /// <summary>
        /// Case-insensitive title match against every other term. The term's own id is excluded so
        /// it can keep its title, and a new term with id -1 is checked against all terms.
        /// </summary>
        private bool CheckSearchTermExist(int termId, string termName)
        {
            return AllSearchTermList.Exists(s => s.SubQuestion.Title.ToLower() == termName.ToLower() && s.SubQuestion.SubQuestionId != Convert.ToInt32(termId));
        }

        /// <summary>
        /// Case-insensitive, trimmed name match that ignores the "(Private)" tag and skips terms
        /// without a regex or a regex name. The edited term itself is excluded, as in
        /// CheckSearchTermExist.
        /// </summary>
        private bool CheckExpressionNameExist(int termId, string expressionName)
        {
            return AllSearchTermList.Any(s => s.ModelRegex != null && s.ModelRegex.Name != null && s.ModelRegex.Name.Replace("(Private)", "").ToLower().Trim() == expressionName.ToLower().Trim() && s.SubQuestion.SubQuestionId != Convert.ToInt32(termId));
        }

        /// <summary>
        /// Fills a fresh ErrorsFound and returns true only when no message was added. All four
        /// fields must be present before the title and regex-name uniqueness checks and the
        /// special-character check on the title run.
        /// </summary>
        private bool ValidateSearchTerm(int TermId, string TermName, string TermDescr, string RegexName, string RegExpression)
        {
            ErrorsFound = new List<string>();

            if (string.IsNullOrEmpty(TermName))
            {
                ErrorsFound.Add(xcAdminResources.TermTitleRequired);
            }

            if (string.IsNullOrEmpty(TermDescr))
            {
                ErrorsFound.Add(xcAdminResources.DiscriptionRequired);
            }

            if (string.IsNullOrEmpty(RegexName))
            {
                ErrorsFound.Add(xcAdminResources.ExpressionNameRequired);
            }

            if (string.IsNullOrEmpty(RegExpression))
            {
                ErrorsFound.Add(xcAdminResources.RegExRequired);
            }

            if (ErrorsFound.Count == 0)
            {
                if (CheckSearchTermExist(TermId, TermName))
                {
                    ErrorsFound.Add(string.Format(xcAdminResources.SearchTermExist, TermName));
                }

                if (CheckExpressionNameExist(TermId, RegexName))
                {
                    ErrorsFound.Add(string.Format(xcAdminResources.ExpressionNameExist, RegexName));
                }

                if (!TermName.Equals(PIICommon.StripSpecialCharacterForScmTitle(TermName)))
                {
                    ErrorsFound.Add(xcAdminResources.SearchTermNameSpecialChar + "\n");
                }
            }

            if (ErrorsFound.Count > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the term form from the view, validates it, and then creates the term and its regex
        /// (id -1) or updates them through PIICommon. AllSearchTermList and both term tables are
        /// reloaded whether or not the save ran. Returns false on a validation failure or a store
        /// error message.
        /// </summary>
        public bool UpdateSearchTerm(string TermId)
        {
            int termId = Convert.ToInt32(TermId);
            string termName = view.GetControlValues("txtTermName").ToString();
            string termDescr = view.GetControlValues("txtDescription").ToString();
            string regexName = view.GetControlValues("txtRegexName").ToString();
            string regex = view.GetControlValues("txtRegex").ToString();
            int visibility = Convert.ToBoolean(view.GetControlValues("chkPublic")) ? (int)PIIItemVisibility.Public : (int)PIIItemVisibility.Private;

            bool isValid = ValidateSearchTerm(termId, termName, termDescr, regexName, regex);
            if (isValid)
            {
                TermRegExReturn retTerm = new TermRegExReturn();
                if (termId == -1)
                {
                    // A new term is sent with id -1 and weight 1, and its regex gets the same
                    // visibility as the term.
                    ProfileSubQuestionInfo term = new ProfileSubQuestionInfo();
                    term.Title = termName;
                    term.Description = termDescr;
                    term.Visibility = visibility;
                    term.SubQuestionId = -1;
                    term.Weight = 1;

                    ProfileRegexInfo regExObj = new ProfileRegexInfo()
                    {
                        Name = regexName,
                        RegularExpression = regex,
                        Visibility = visibility
                    };
                    retTerm = PIICommon.CreateSearchTermRegEx(term, regExObj);

                }
                else
                {
                    SubQuestionDto term = new SubQuestionDto()
                    {
                        Title = termName,
                        Description = termDescr,
                        Visibility = visibility,
                        SubQuestionId = termId,
                        Weight = 1
                    };
                    // The regex id comes from CurrentSearchTermRegexId, not from the form, so that
                    // property must name the regex of the term being edited.
                    RegexDto regExObj = new RegexDto()
                    {
                        RegexId = Convert.ToInt32(CurrentSearchTermRegexId),
                        Name = regexName,
                        RegularExpression = regex,
                        Visibility = visibility
                    };
                    // The "(Private)" tag is dropped from both names before the update, as
                    // UpdateProfile does for the titles it sends.
                    term.Title = term.Title.Replace("(Private)", "");
                    regExObj.Name = regExObj.Name.Replace("(Private)", "");
                    retTerm = PIICommon.UpdateSearchTermRegEx(term, regExObj);
                }

                if (!string.IsNullOrEmpty(retTerm.ErrorMessage))
                {
                    ErrorsFound.Add(retTerm.ErrorMessage);
                    isValid = false;
                }
            }
            AllSearchTermList = PIICommon.listSearchTerms();
            SearchTermsDataTable = PIICommon.GetComplianeTermsTable(AllSearchTermList);
            SearchTermsRegexDataTable = PIICommon.GetComplianeTermsRegexTable(AllSearchTermList);
            return isValid;
        }

        /// <summary>
        /// An empty or "0" id returns false without any call. The term is deleted only when both
        /// its id and its regex id are positive. A term without a regex keeps termRegexId at -1, so
        /// nothing is deleted, yet the lists are still reloaded and true is returned. Error text
        /// from the delete is appended to ErrorsFound. Any exception makes the method return false,
        /// for example an id missing from AllSearchTermList or appearing in it twice.
        /// </summary>
        public bool DeleteSearchTerm(string TermId)
        {
            try
            {
                if (string.IsNullOrEmpty(TermId) || TermId == "0")
                {
                    return false;
                }

                int sTermId = galsaRio.Logic.CoreCommon.xc2Int(TermId);
                int termRegexId = -1;

                SubQuestionResponseDto st = AllSearchTermList.SingleOrDefault(s => s.SubQuestion.SubQuestionId == sTermId);

                string termName = st.SubQuestion.Title;
                if (st != null && st.ModelRegex != null)
                {
                    termRegexId = st.ModelRegex.RegexId;
                }

                if (sTermId > 0 && termRegexId > 0)
                {
                    string ret = PIICommon.DeleteSearchTermRegEx(sTermId, termRegexId, termName);
                    if (!string.IsNullOrEmpty(ret))
                    {
                        ErrorsFound.Add(ret);
                    }
                }
                AllSearchTermList = PIICommon.listSearchTerms();
                SearchTermsDataTable = PIICommon.GetComplianeTermsTable(AllSearchTermList);
                SearchTermsRegexDataTable = PIICommon.GetComplianeTermsRegexTable(AllSearchTermList);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }




    }
}
