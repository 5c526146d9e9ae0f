//==============================================================================
//
// CLASSES: ActDirGroupUser
//
// DESCRIPTION:
// Methods and properties for getting users from Active Directory groups
// 
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Security.Principal;
using System.Management;
using System.Diagnostics;
using System.Collections;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;

namespace galsaRio.Logic
{
	/// <summary>
	/// Static helpers that locate an AD group or domain by walking outward from the current domain
	/// through trusts, flatten a group's nested membership into one record per security identifier,
	/// and expose the result as a DataTable, a string list or a membership check.
	/// </summary>
	public class ActDirGroupUser
	{
		/// <summary>
		/// Column names of the table built by CreateGroupDataTable. PrepareTable writes the
		/// DOMAIN\sam account name into COL_DOMAIN_NAME, so that column holds the account, not just
		/// its domain. GetADGroupUsers reads rows back through these same constants.
		/// </summary>
		public const string COL_DOMAIN_NAME = "DomainName";
		public const string COL_FUll_NAME = "Name";
		public const string COL_MEMBER_OF = "MemberOf";
		public const string COL_EMAIL_ADDR = "EmailAddr";
		/// <summary>
		/// Name given to the DataTable that GetGroupData returns as a view.
		/// </summary>
		private const string TABLE_NAME = "GroupTable";

		/// <summary>
		/// MaxLength limits applied to the table columns; the DataTable rejects a longer string
		/// when it is assigned to a row. PrepareTable cuts only the MemberOf text to
		/// COL_MEMBER_OF_MAXLEN before assigning it.
		/// </summary>
		private const int COL_DOMAIN_NAME_MAXLEN = 255;
		private const int COL_FUll_NAME_MAXLEN = 255;
		private const int COL_EMAIL_ADDR_MAXLEN = 255;
		private const int COL_MEMBER_OF_MAXLEN = 4000;
        /// <summary>
        /// Every trace in this class goes through this switch, so its configured level, looked up
        /// by the name "SPActDirGroupUser", decides which Verbose, Warning and Error messages are
        /// written.
        /// </summary>
        public static TraceSwitch SPActDirGroupUserSwitch = new TraceSwitch("SPActDirGroupUser", "Show Act. Dir. Group User switch");

        /// <summary>
        /// Static cache of credentials keyed by domain name, each value a one-entry map of user
        /// name to password. GetPrincipalContextForRemoteForests fills it and reads it back; it is
        /// shared by every caller in the process and entries are never removed.
        /// </summary>
        static Dictionary<string, Dictionary<string, string>> alreadyFetchedCredentials = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Static map from NETBIOS domain name (key) to fully qualified domain name (value), parsed
        /// from the DomainMapping app setting. It is filled only while it is empty, so a setting
        /// that yields no entries is parsed again on every lookup.
        /// </summary>
        static Dictionary<string, string> domainMappings = new Dictionary<string, string>();

         
        #region Main Methods
        /// <summary>
		/// Gets a group defined in AD by searching the group in all the domains 
		/// from all the trust relationships (Current Forest, Related Forests, Other Domains
		/// </summary>
		/// <param name="DomainName">The name of the domain where the group is stored (if it's known)</param>
		/// <param name="GroupName">The name of the group</param>
		/// <param name="IsOutboundTrust"><CODE>True</CODE> if the group is in a domain from a trust External/ Forest Outbound trust relationship with the local user running this product</param>
		/// <param name="adPrincipalContext">AD' <CODE>PrincipalContext</CODE></param>
		/// <param name="SearchErrMsgBuilder">StringBuilder object that contains additional error messages encountered while searching principal context</param>
		/// <returns>The group defined in AD</returns>
		private static GroupPrincipal GetGroup(string DomainName, string GroupName, bool IsOutboundTrust, 
			ref PrincipalContext adPrincipalContext, ref StringBuilder SearchErrMsgBuilder)
		{
			// Stays null when the lookup fails, finds nothing, or the name check below rejects the
			// match.
			GroupPrincipal group = null;
            try
            {
                // The binding rules are tried in order and the first one that applies wins. With
                // the operations account switched on, the secure context is used for DomainName,
                // even a null one, ahead of every other rule.
                if (Belvovan.Core.Logic.ActDirGroupUserSupport.useOperationsAccount == true)
                {
                    adPrincipalContext = Belvovan.Core.Logic.ActDirGroupUserSupport.GetSecurePrincipalContext(DomainName);
                }
                else if (DomainName == null)
                {
                    adPrincipalContext = new PrincipalContext(ContextType.Domain);
                }
                else if (IsOutboundTrust)
                {
                    // Domains reached over an outbound trust get their context from the support
                    // class's secure factory rather than from the current identity.
                    adPrincipalContext = Belvovan.Core.Logic.ActDirGroupUserSupport.GetSecurePrincipalContext(DomainName);
                }
                else if (DomainName.Any(char.IsWhiteSpace))
                {   //No valid userdomain\group           
                    adPrincipalContext = new PrincipalContext(ContextType.Domain);
                }
                else
                {
                    adPrincipalContext = new PrincipalContext(ContextType.Domain, DomainName);
                }
                // ValidateCredentials with a null user and password under Negotiate checks whether
                // the current identity can bind. Its boolean result is ignored, so only an
                // exception it throws matters, and that goes to the catch below. Unlike GetUser,
                // this check also runs under the operations account.
                if (!IsOutboundTrust)
                {
                    adPrincipalContext.ValidateCredentials(null, null, ContextOptions.Negotiate);
                }
                // FindByIdentity accepts any identity form, such as a SAM name, DOMAIN\name, SID
                // or distinguished name. It returns null when nothing matches.
                group = GroupPrincipal.FindByIdentity(adPrincipalContext, GroupName);
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetGroup: adPrinicipalContext" + adPrincipalContext
                    + (adPrincipalContext == null ? " is null" : "  is not null ") + "Group is" + group + (group == null ? " is null" : "is not null.")
                    + "DomainName " + DomainName + " GroupName: " + GroupName, SPActDirGroupUserSwitch);
                // Keeps the match only if NETBIOS\CN or NETBIOS\SAM equals the requested name,
                // ignoring case. For example, "CORP\Sales" resolving to CN "Sales Team" with SAM
                // "Sales" in corp.example.com gives "corp\Sales", which matches. A bare "Sales"
                // can never equal a qualified form, so such requests end up null.
                if (group != null && (GetQualifiedGroupName(group, true).ToUpper() != GroupName.ToUpper() && GetQualifiedGroupName(group, false).ToUpper() != GroupName.ToUpper()))
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetGroup: Have to set group as null - since CN and SAM name are not same.", SPActDirGroupUserSwitch);
                    group = null;
                }
            }
            catch (Exception ex)
            {
                // Directory COM errors are rethrown to the caller, so GetActDirDomainData's
                // per-trust catch records them. Any other error is appended to the message
                // builder, and null is returned.
                if (ex is System.DirectoryServices.DirectoryServicesCOMException)
                {
                    throw ex;
                }
                // With a null builder the error message is dropped and only the null result
                // remains.
                if (SearchErrMsgBuilder != null)
                {
                    PrepareStrBuilder(ref SearchErrMsgBuilder);
                    SearchErrMsgBuilder.Append(ex.Message);
                }
            }

			return group;
		}

        /// <summary>
        /// Finds a user, or a group when isDomainGroup is set, using the same binding rules as
        /// GetGroup. The result goes through no name check, so whatever FindByIdentity returns is
        /// passed back. adPrincipalContext is overwritten with the context that was used, and the
        /// caller owns it.
        /// </summary>
        public static Principal GetUser(string DomainName, string user, bool IsOutboundTrust,
            ref PrincipalContext adPrincipalContext, ref StringBuilder SearchErrMsgBuilder, bool isDomainGroup = false)
        {
            Principal userPrincipal = null;
            try
            {
                if (Belvovan.Core.Logic.ActDirGroupUserSupport.useOperationsAccount == true)
                {
                    adPrincipalContext = Belvovan.Core.Logic.ActDirGroupUserSupport.GetSecurePrincipalContext(DomainName);
                }
                else if (DomainName == null)
                {
                    adPrincipalContext = new PrincipalContext(ContextType.Domain);
                }
                else if (IsOutboundTrust)
                {
                    adPrincipalContext = Belvovan.Core.Logic.ActDirGroupUserSupport.GetSecurePrincipalContext(DomainName);
                }
                else if (DomainName.Any(char.IsWhiteSpace))
                {   //No valid userdomain\group           
                    adPrincipalContext = new PrincipalContext(ContextType.Domain);
                }
                else
                {
                    adPrincipalContext = new PrincipalContext(ContextType.Domain, DomainName);
                }
                // Unlike GetGroup, the bind check is also skipped when the operations account is
                // in use.
                if (!IsOutboundTrust && !Belvovan.Core.Logic.ActDirGroupUserSupport.useOperationsAccount)
                {
                    adPrincipalContext.ValidateCredentials(null, null, ContextOptions.Negotiate);
                }
                // isDomainGroup only chooses which principal type FindByIdentity is called on.
                // Both results come back typed as Principal.
                if (!isDomainGroup)
                {
                    userPrincipal = UserPrincipal.FindByIdentity(adPrincipalContext, user);
                }
                else
                {
                    userPrincipal = GroupPrincipal.FindByIdentity(adPrincipalContext, user);
                }
            }
            catch (Exception ex)
            {
                if (ex is System.DirectoryServices.DirectoryServicesCOMException)
                {
                    throw ex;
                }
                if (SearchErrMsgBuilder != null)
                {
                    PrepareStrBuilder(ref SearchErrMsgBuilder);
                    SearchErrMsgBuilder.Append(ex.Message);
                }
            }

            return userPrincipal;
        }

		/// <summary>
		/// Builds the text appended to the search error message when a trust target cannot be
		/// reached. It returns an empty string when ex is null. For example, source "corp.local "
		/// and target "Other.Net" give "Cannot connect to the domain controller for domain:
		/// OTHER.NET from domain: CORP.LOCAL." followed by a line break and the exception message.
		/// </summary>
		static string GetUnreachableActDirObjMessage(string source, string target, Exception ex)
		{
			string msg = string.Empty;
			string sourceName = string.IsNullOrEmpty(source) ? string.Empty : source.Trim().ToUpper();
			string tgtName = string.IsNullOrEmpty(target) ? string.Empty : target.Trim().ToUpper();
			if (ex != null)
			{
				msg = "Cannot connect to the domain controller for domain: " + tgtName + " from domain: " + sourceName + ". \r\n";
				msg += ex.Message;
			}
			return msg;
		}
        /// <summary>
        /// Gets all the DNS domains from the current AD Forest together with the NETBIOS domain name for each one
        /// </summary>
        /// <returns>Dictionary of all the DNS domains from all the related Forests and its NETBIOS domain names</returns>
        static Dictionary<string, string> GetCurrentForestDict()
        {
            // Maps each DNS domain name of the current forest to its NETBIOS name. Exceptions from
            // the directory calls are not caught here and reach the caller.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            string domainDNSName = string.Empty;
            string domainNETBIOSName = string.Empty;
            // RootDSE of the domain controller reached by the current identity. Its
            // configurationNamingContext is the DN of the Configuration partition, and the
            // Partitions container under that partition holds one crossRef object per naming
            // context.
            DirectoryEntry root = new DirectoryEntry("LDAP://RootDSE");
            string lCName = root.Properties["configurationNamingContext"].Value.ToString();
            DirectoryEntry entry = new DirectoryEntry("LDAP://CN=Partitions," + lCName);
            DirectorySearcher searcher = new DirectorySearcher(entry);
            // crossRef objects with systemFlags 3 are the ones AD creates for domain naming
            // contexts, which carry both dnsRoot and nETBIOSName.
            searcher.Filter = "(&(objectclass=crossRef)(systemflags=3))";
            searcher.PropertiesToLoad.Add("nCName");
            searcher.PropertiesToLoad.Add("dnsRoot");
            searcher.PropertiesToLoad.Add("nETBIOSName");
            using (SearchResultCollection results = searcher.FindAll())
            {
                foreach (SearchResult sr in results)
                {
                    // Reads the first value of each attribute and maps a null to an empty string.
                    // For example, dnsRoot "corp.example.com" with nETBIOSName "CORP" becomes the
                    // entry corp.example.com -> CORP.
                    domainDNSName = (string)sr.Properties["dnsRoot"][0];
                    if (domainDNSName == null) domainDNSName = string.Empty;
                    domainNETBIOSName = (string)sr.Properties["nETBIOSName"][0];
                    if (domainNETBIOSName == null) domainNETBIOSName = string.Empty;
                    // The first entry for a DNS name is kept and later duplicates are skipped, so
                    // Add never throws on a repeated key.
                    if (!dict.ContainsKey(domainDNSName)) 
                    {
                        dict.Add(domainDNSName, domainNETBIOSName);
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Dictionary Key: " + domainDNSName + "      Value: " + domainNETBIOSName, SPActDirGroupUserSwitch);
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Gets all the DNS domains from all the AD Forests that have a trust relationship with the specified AD Forest 
        /// together with the NETBIOS domain name for each one
        /// </summary>
        /// <param name="TrustedForestName">Other AD Forest from a trust relationship with the current AD Forest</param>
        /// <returns>Dictionary of all the DNS domains from all the related Forests and its NETBIOS domain names</returns>
        static Dictionary<string, string> GetTrustedForestDict(string TrustedForestName)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Reads, from the current forest, the trust to the named forest. The domains it lists
            // are those the trust information exposes, with both their DNS and NETBIOS names.
            ForestTrustRelationshipInformation forest = Forest.GetCurrentForest().GetTrustRelationship(TrustedForestName);
            if (forest != null)
            {
                foreach (ForestTrustDomainInformation di in forest.TrustedDomainInformation)
                {
                    // Deduplicates by DNS name, keeping the first NETBIOS name seen.
                    if (!dict.ContainsKey(di.DnsName)) 
                    {
                        dict.Add(di.DnsName, di.NetBiosName);
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Trusted Forest " + TrustedForestName + "    Dictionary Key: " + di.DnsName + "      Value: " + di.NetBiosName, SPActDirGroupUserSwitch);
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Gets all the DNS domains from all the AD Forests with a trust relationship to the current AD Forest 
        /// together with the NETBIOS domain name for each one
        /// </summary>
        /// <returns>Dictionary of all the DNS domains from all the related Forests and its NETBIOS domain names</returns>
        public static Dictionary<string, string> GetAllForestsDict()
        {
            try
            {
                // Starts from the current forest's domains and then merges in each trusted
                // forest's domains. When the same DNS name appears twice, the first mapping seen
                // wins.
                Dictionary<string, string> dict = GetCurrentForestDict();
                Dictionary<string, string> trustedForestDict = new Dictionary<string,string>();
                TrustRelationshipInformationCollection trustInfo = Forest.GetCurrentForest().GetAllTrustRelationships();
                foreach (TrustRelationshipInformation di in trustInfo)
                {
                    // Skips trusts whose target is already a key, such as a target domain that
                    // belongs to the current forest, so that forest is not queried again.
                    if (!dict.ContainsKey(di.TargetName))
                    {
                        trustedForestDict = GetTrustedForestDict(di.TargetName);
                        foreach (string s in trustedForestDict.Keys)
                        {
                            if (!dict.ContainsKey(s))
                            {
                                dict.Add(s, trustedForestDict[s]);
                            }
                        }
                    }
                }
                return dict;
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Problem occured while enumerating the forests " + ex.Message, SPActDirGroupUserSwitch);
            }
            return null;
        }

        /// <summary>
        /// Gets the DNS domain name (and the NETBIOS domain name) from the related AD domain object
        /// </summary>
        /// <param name="domain">AD domain</param>
        /// <param name="forestDict">Dictionary of all the DNS domains from all the AD Forests with a trust relationship to the current AD Forest together with the NETBIOS domain name for each one</param>
        /// <param name="convertToUpper">Is to convert the NETBIOS name into upper case?</param>
        /// <param name="DnsName">DNS domain name</param>
        /// <param name="NetBiosName">NETBIOS domain name</param>
        /// <param name="LeftmostDomainName">The leftmost part of the second-level domain of the DNS domain</param>
        static void GetDomainNames(Domain domain,
            Dictionary<string, string> forestDict,
            bool convertToUpper,
            ref string DnsName,
            ref string NetBiosName,
            ref string LeftmostDomainName)
        {
            // All three outputs are reset first, so a call inside a loop never carries names over
            // from the previous domain.
            DnsName = string.Empty;
            NetBiosName = string.Empty;
            LeftmostDomainName = string.Empty;
            if (domain != null)
            {
                DnsName = domain.Name;
                // LeftmostDomainName is the first DNS label. For example, "emea.corp.example.com"
                // gives "emea". A single-label name such as "corp" leaves it empty.
                int pos = DnsName.IndexOf(".");
                if (pos >= 0)
                {
                    //The part of the domain name before the first point is used to search directly in the domain
                    LeftmostDomainName = DnsName.Substring(0, pos);
                }
                // The NETBIOS name comes only from the dictionary. A domain missing from
                // forestDict keeps an empty NetBiosName, so in GetActDirDomainData it never equals
                // a non-empty SearchDomainName and is skipped.
                if (forestDict != null && forestDict.Count > 0 && forestDict.ContainsKey(DnsName))
                {
                    //The domain name to be used in searching for the user (group)
                    NetBiosName = forestDict[DnsName];
                    if (NetBiosName == null) NetBiosName = string.Empty;
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "The NetBios domain name " + NetBiosName + " for the domain " + DnsName 
                        + " has been found. The LeftmostDomainName is : " + LeftmostDomainName, 
                        SPActDirGroupUserSwitch);
                }
            }
            //The user name's domain should be upper case
            if (convertToUpper)
            {
                NetBiosName = NetBiosName.ToUpper();
                LeftmostDomainName = LeftmostDomainName.ToUpper();
            }
        }

        /// <summary>
        /// Replaces the text before the first backslash with substituteDomainName and keeps the
        /// backslash and the rest. For example, ("CORP\Sales", "EMEA") gives "EMEA\Sales". With an
        /// empty substitute, which every call here passes, the name comes back unchanged.
        /// </summary>
        static string GetTransformedGroupName(string origName, string substituteDomainName)
        {
            string transformedName = origName;
            if (!string.IsNullOrEmpty(substituteDomainName) && origName.IndexOf("\\") >= 0)
            {
                string userPart = origName.Substring(origName.IndexOf("\\"));
                transformedName = substituteDomainName + userPart;
            }
            return transformedName;
        }

        /// <summary>
        /// Called before each append, so messages end up separated by a blank line and the first
        /// message has no leading separator.
        /// </summary>
        static void PrepareStrBuilder(ref StringBuilder SearchErrMsgBuilder)
        {
            if (SearchErrMsgBuilder != null && SearchErrMsgBuilder.Length > 0)
            {
                SearchErrMsgBuilder.Append("\r\n\r\n");
            }
        }
        /// <summary>
        /// Looks for a domain (isActDirDomain) or a group in four stages and stops at the first
        /// hit: the current domain, the domains of the current forest, the domains of forests
        /// linked by forest trusts, and then domains linked by external trusts to any
        /// current-forest domain. It returns a DirectoryContext or a GroupPrincipal, or null. It
        /// sets isObjFound, hands back the PrincipalContext from the last GetGroup call (the caller
        /// disposes it), and fills SearchErrMsg with the reachability and lookup errors gathered
        /// along the way.
        /// </summary>
        public static System.Object GetActDirDomainData(string objName, bool isActDirDomain, ref bool isObjFound, ref PrincipalContext myPrincipalContext, ref string SearchErrMsg)
        {
            
            
            DirectoryContext domainContext = null;
            GroupPrincipal group = null;
            PrincipalContext adPrincipalContext = null;
			Forest CurrentForest = null;
            Forest forest = null;
            DirectoryContext context = null;
            Domain extDomain = null; 
            string ErrMsg = null;
            StringBuilder SearchErrMsgBuilder = new StringBuilder();
            string SearchDomainName = string.Empty;
            string SearchGroupName = string.Empty;
            Domain CurrentDomain = null;
            bool convertToUpper = true;
            string NetBiosName = string.Empty;
            string DnsName = string.Empty;
            string LeftmostDomainName = string.Empty;
            Dictionary<string, string> forestDict = null;
            bool objFound = false;
            // The label is used only in trace text, for example "Group CORP\Sales".
            string objLabel = isActDirDomain ? "Domain" : "Group";
            objLabel += " ";
            // The check sits before the try, so a null or blank name reaches the caller as an
            // exception instead of being swallowed by the catch at the end.
            if (string.IsNullOrEmpty(objName))
            {
                throw new Exception("GetActDirDomainData(): The objName parameter cannot be null/blank");
            }
            try
            {
                SearchErrMsg = string.Empty;
                // A domain search uses the whole name, trimmed and upper-cased, so " corp "
                // becomes "CORP". A group "corp\Sales" gives "CORP". Because the backslash index
                // must be above zero, "Sales" or "\Sales" leave SearchDomainName empty, and then
                // every domain visited passes the domain filter.
                if (isActDirDomain)
                {
                    SearchDomainName = objName.Trim().ToUpper();
                }
                else if (objName.IndexOf("\\") > 0)
                {
                    //If the group's name is DOMAIN_NAME\GROUP_NAME we'll use only DOMAIN_NAME part for searchingwithin all the domains from the forests linked to the current forest
                    SearchDomainName = objName.Substring(0, objName.IndexOf("\\"));
                    //The NETBIOS user domain name has to be upper case
                    SearchDomainName = SearchDomainName.ToUpper();
                }
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Start getting data for the " + objLabel + objName, SPActDirGroupUserSwitch);

                // The search runs inside this delegate. Locals such as objFound, group,
                // domainContext and adPrincipalContext are captured by the closure, so the values
                // it assigns are visible after the call returns.
                xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    try
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Searching for the " + objLabel + objName + " in the current domain. ", SPActDirGroupUserSwitch);
                        // The StartADSearchFromSPDomain setting chooses whether the search starts
                        // at the computer's domain or at the domain supplied by the support class.
                        CurrentDomain = SNames.IsTrue("StartADSearchFromSPDomain") ? Domain.GetComputerDomain() : Belvovan.Core.Logic.ActDirGroupUserSupport.GetDomain();
                        // This dictionary covers the current forest only. Stage three later
                        // replaces it with each trusted forest's own dictionary.
                        forestDict = GetCurrentForestDict();
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "The current Domain name: "
                            + (CurrentDomain == null ? "NULL" : CurrentDomain.Name + " SearchDomainName: " + SearchDomainName), SPActDirGroupUserSwitch);
                        GetDomainNames(CurrentDomain, forestDict, convertToUpper, ref DnsName, ref NetBiosName, ref LeftmostDomainName);
                        // A domain qualifies when its NETBIOS name equals SearchDomainName, or
                        // whenever no domain part was given.
                        if ((!string.IsNullOrEmpty(SearchDomainName) && NetBiosName == SearchDomainName) || string.IsNullOrEmpty(SearchDomainName))
                        {
							if (isActDirDomain)
							{
								objFound = true;
                                // Found as soon as the NETBIOS name matches. The context is built
                                // from SearchDomainName, not from the DNS name, through
                                // GetContext.
                                domainContext = GetContext(SearchDomainName);
							}
							else
							{
								SearchGroupName = GetTransformedGroupName(objName, ""); 
								// A null DomainName makes GetGroup bind to the default domain.
								// Whether the group counts as found depends on GetGroup's
								// qualified-name check.
								group = GetGroup(null, SearchGroupName, false, ref adPrincipalContext, ref SearchErrMsgBuilder);
								objFound = (group != null);
							}
                        }
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "The " + objLabel + objName + " is " + (objFound ? "" : "not") + " found in the current domain. ", SPActDirGroupUserSwitch);
                        if (!objFound)
                        {
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Searching for the " + objLabel + objName + " in the current Forest.", SPActDirGroupUserSwitch);
                            // CurrentDomain is dereferenced here. If it was null, the exception
                            // goes to the catch at the end of the delegate and the search ends
                            // with nothing found.
                            CurrentForest = CurrentDomain.Forest;
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "The current Forest name: " + (CurrentForest == null ? "NULL" : CurrentForest.Name), SPActDirGroupUserSwitch);
                            if (CurrentForest != null)
                            {
                                // This loop also visits the current domain again. Each domain is
                                // searched by its DNS name, so GetGroup binds explicitly to that
                                // domain.
                                foreach (Domain d in CurrentForest.Domains)
                                {
                                    GetDomainNames(d, forestDict, convertToUpper, ref DnsName, ref NetBiosName, ref LeftmostDomainName);
                                    if ((!string.IsNullOrEmpty(SearchDomainName) && NetBiosName == SearchDomainName) || string.IsNullOrEmpty(SearchDomainName))
                                    {
										if (isActDirDomain)
										{
											objFound = true;
											domainContext = GetContext(SearchDomainName);
										}
										else
										{
											SearchGroupName = GetTransformedGroupName(objName, "");
											group = GetGroup(d.Name, SearchGroupName, false, ref adPrincipalContext, ref SearchErrMsgBuilder);
											objFound = (group != null);
										}
                                    }
                                    // Stops at the first domain where the object is found, leaving
                                    // group and adPrincipalContext as that lookup set them.
                                    if (objFound) break;
                                }
                            }
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "The " + objLabel + objName + " is " + (objFound ? "" : "not") + " found in the current Forest. ", SPActDirGroupUserSwitch);
                        }

                        // The exclusion list is read once and then checked against each trust's
                        // target name, in both the forest-trust and the external-trust stage.
                        List<string> excludedTrustedDomains = CoreCommon.GetExcludedTrustedDomains();

                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Get Excluded Trusted Domains From Settings",SPActDirGroupUserSwitch);


                        //Search all the forests with a trust relationship to the current Forest
                        if (!objFound)
                        {
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Searching for the " + objLabel + objName + " among all the forests having a trust relationship with the current Forest.", SPActDirGroupUserSwitch);
                            TrustRelationshipInformationCollection trustArr;
                            // Without a current forest this stage only logs that nothing was
                            // found.
                            if (CurrentForest != null)
                            {
                                trustArr = CurrentForest.GetAllTrustRelationships();
                                foreach (TrustRelationshipInformation tri in trustArr)
                                {
                                    // Excluded or null trusts are skipped before their type is
                                    // looked at. The type string passed in only labels the trace.
                                    if (!IsTrustedExcluded(tri, ref excludedTrustedDomains, CurrentForest.Name, TrustType.Forest.ToString()))
                                    {
                                        // Only forest trusts are handled here. External trusts are
                                        // searched in the next stage.
                                        if (tri.TrustType == TrustType.Forest)
                                        {
                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Current Forest: " + CurrentForest.Name + ". Checking the Forest " + tri.TargetName
                                                + " (trust relationship with the current Forest - " + (tri.TrustDirection == TrustDirection.Outbound ? "Outbound" : (tri.TrustDirection == TrustDirection.Inbound ? "Inbound" : "Bidirectional")) + ")", SPActDirGroupUserSwitch);
                                            try
                                            {
                                                // An outbound trust, or the operations account,
                                                // takes the secure forest context. Otherwise the
                                                // current identity binds, since null user and
                                                // password mean default credentials.
                                                if (tri.TrustDirection == TrustDirection.Outbound || Belvovan.Core.Logic.ActDirGroupUserSupport.useOperationsAccount == true)  //Get the operation account domain context only if the target domain is in local one
                                                {
                                                    context = Belvovan.Core.Logic.ActDirGroupUserSupport.GetSecureDirectoryContext(tri.TargetName, DirectoryContextType.Forest);
                                                }
                                                else
                                                {
                                                    context = new DirectoryContext(DirectoryContextType.Forest, tri.TargetName, null, null);
                                                }
												// TryGetForest leaves forest null on failure, and
												// isValidForestDomains then rejects it, so an
												// unreachable forest is skipped without an
												// exception.
												TryGetForest(context, tri.TargetName, ref forest);
                                                if (isValidForestDomains(forest))
                                                {
                                                    // The trace prints "NOT NULL" when a forest object
                                                    // exists.
                                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "The forest object is " + (forest != null ? "NOT" : "") + " NULL. ", SPActDirGroupUserSwitch);
                                                    // Replaces forestDict with this trusted forest's
                                                    // DNS-to-NETBIOS map, so GetDomainNames resolves
                                                    // NETBIOS names for this forest's domains.
                                                    forestDict = GetTrustedForestDict(forest.Name);
                                                    foreach (Domain d in forest.Domains)
                                                    {
                                                        if (d != null)
                                                        {
                                                            GetDomainNames(d, forestDict, convertToUpper, ref DnsName, ref NetBiosName, ref LeftmostDomainName);
                                                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "The Forest domain name " + DnsName + "      NetBios name " + NetBiosName, SPActDirGroupUserSwitch);
                                                            // Same rule as in the earlier stages: an equal
                                                            // NETBIOS name, or no domain part at all.
                                                            if ((!string.IsNullOrEmpty(SearchDomainName) && NetBiosName == SearchDomainName) || string.IsNullOrEmpty(SearchDomainName))
                                                            {
                                                                if (isActDirDomain)
                                                                {
                                                                    objFound = true;
                                                                    if (tri.TrustDirection == TrustDirection.Outbound || Belvovan.Core.Logic.ActDirGroupUserSupport.useOperationsAccount == true)  //Get the operation account domain context only if the target domain is in local one
                                                                    {
                                                                        // The direction test is repeated here so that the
                                                                        // returned domain context uses the same credential
                                                                        // rule as the forest context did.
                                                                        domainContext = Belvovan.Core.Logic.ActDirGroupUserSupport.GetSecureDirectoryContext(SearchDomainName, DirectoryContextType.Domain);
                                                                    }
                                                                    else
                                                                    {
                                                                        domainContext = new DirectoryContext(DirectoryContextType.Domain, SearchDomainName, null, null);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    SearchGroupName = GetTransformedGroupName(objName, "");
                                                                    // The outbound flag is passed on, so GetGroup takes
                                                                    // the secure context and skips its bind check for
                                                                    // domains reached over an outbound trust.
                                                                    group = GetGroup(d.Name, SearchGroupName, tri.TrustDirection == TrustDirection.Outbound, ref adPrincipalContext, ref SearchErrMsgBuilder);
                                                                    objFound = (group != null);
                                                                }
                                                            }
                                                            // The first break leaves the domain loop, and the
                                                            // check after the trace leaves the trust loop.
                                                            if (objFound) break;
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any failure for one trust, including a
                                                // DirectoryServicesCOMException rethrown by
                                                // GetGroup, is added to the error text, and the loop
                                                // goes on to the next trust.
                                                ErrMsg = GetUnreachableActDirObjMessage(tri.SourceName, tri.TargetName, ex);
                                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Exception encountered: " + ErrMsg, SPActDirGroupUserSwitch);
                                                PrepareStrBuilder(ref SearchErrMsgBuilder);
                                                SearchErrMsgBuilder.Append(ErrMsg);

                                            }
                                        }
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "The " + objLabel + objName + " is " + (objFound ? "" : "not") + " found among domains from the Forest " +
                                            tri.TargetName, SPActDirGroupUserSwitch);
                                        if (objFound) break;
                                    }
                                }
                            }
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "The " + objLabel + objName + " is " + (objFound ? "" : "not") + " found among other AD Forests linked to the current Forest by a trust relationship.", SPActDirGroupUserSwitch);
                        }

                        //Search all the domains from all the forests with an external trust relationship to the domains from the current Forest
                        if (!objFound)
                        {

                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Searching for the " + objLabel + objName + " among all the domains having an external trust relationship with a domain from the current Forest.", SPActDirGroupUserSwitch);
                            if (CurrentForest != null)
                            {
                                // External trusts are attached to individual domains, so the
                                // trusts of every domain in the current forest are enumerated.
                                foreach (Domain cFD in CurrentForest.Domains)
                                {
                                    if (cFD != null)
                                    {
                                        TrustRelationshipInformationCollection cDomTriCol;
                                        cDomTriCol = cFD.GetAllTrustRelationships();
                                        foreach (TrustRelationshipInformation tri in cDomTriCol)
                                        {
                                            // Exclusion is checked first, then the type: only
                                            // External trusts are searched here.
                                            if (!IsTrustedExcluded(tri, ref excludedTrustedDomains, CurrentForest.Name, TrustType.External.ToString()))
                                            {
                                                if (tri.TrustType == TrustType.External)
                                                {
                                                    try
                                                    {
                                                        if (tri.TrustDirection == TrustDirection.Outbound || Belvovan.Core.Logic.ActDirGroupUserSupport.useOperationsAccount == true)  //Get the operation account domain context only if the target domain is in local one
                                                        {
                                                            context = Belvovan.Core.Logic.ActDirGroupUserSupport.GetSecureDirectoryContext(tri.TargetName, DirectoryContextType.Domain);
                                                        }
                                                        else
                                                        {
                                                            context = new DirectoryContext(DirectoryContextType.Domain, tri.TargetName, null, null);
                                                        }
														// TryGetDomain always overwrites extDomain, with
														// null on failure, so a domain from an earlier
														// iteration is never reused.
														TryGetDomain(context, tri.TargetName, ref extDomain);
                                                        if (extDomain != null)
                                                        {

                                                            // Here the match is a prefix test on the upper-cased
                                                            // DNS name rather than an equal NETBIOS name. For
                                                            // example, "CORP" matches "CORP.EXAMPLE.COM" and
                                                            // also "CORPORATE.NET".
                                                            if ((!string.IsNullOrEmpty(SearchDomainName) && (extDomain.Name.ToUpper().StartsWith(SearchDomainName))) || string.IsNullOrEmpty(SearchDomainName))
                                                            {
																if (isActDirDomain)
																{
																	objFound = true;
																	if (tri.TrustDirection == TrustDirection.Outbound || Belvovan.Core.Logic.ActDirGroupUserSupport.useOperationsAccount == true)  //Get the operation account domain context only if the target domain is in local one
																	{
																		domainContext = Belvovan.Core.Logic.ActDirGroupUserSupport.GetSecureDirectoryContext(SearchDomainName, DirectoryContextType.Domain);
																	}
																	else
																	{
																		domainContext = new DirectoryContext(DirectoryContextType.Domain, SearchDomainName, null, null);
																	}
																}
																else
																{
																	// The external domain is searched by its DNS name
																	// with the caller's name as given. The outbound flag
																	// selects the secure context inside GetGroup.
																	group = GetGroup(extDomain.Name, objName, (tri.TrustDirection == TrustDirection.Outbound), ref adPrincipalContext, ref SearchErrMsgBuilder);
																	objFound = (group != null);
																}
                                                                // Logged after the attempt, and only for domains
                                                                // that passed the name filter.
                                                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Current Forest's domain: " + cFD.Name + ". Checking the external domain " + extDomain.Name + " (trust relationship - "
                                                                    + (tri.TrustDirection == TrustDirection.Outbound ? "Outbound" : (tri.TrustDirection == TrustDirection.Inbound ? "Inbound" : "Bidirectional")) + ")", SPActDirGroupUserSwitch);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrMsg = GetUnreachableActDirObjMessage(tri.SourceName, tri.TargetName, ex);
                                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Exception encountered: " + ErrMsg, SPActDirGroupUserSwitch);
                                                        PrepareStrBuilder(ref SearchErrMsgBuilder);
                                                        SearchErrMsgBuilder.Append(ErrMsg);
                                                    }
                                                }
                                                // The break inside the trust loop and the one after
                                                // it stop both loops at the first hit.
                                                if (objFound) break;
                                            }
                                        }
                                    }
                                    if (objFound) break;
                                }
                            }
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "The " + objLabel + objName + " is " + (objFound ? "" : "not") + " found among external domains linked to the current Forest's domains by a trust relationship.", SPActDirGroupUserSwitch);
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception not handled in a stage ends the whole search. It is only
                        // traced, and the method still returns whatever objFound and the outputs
                        // hold.
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "'Silent' exception encountered: " + ex.Message + "\r\n" + ex.StackTrace, SPActDirGroupUserSwitch);
                    }
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, objLabel + "Search End.", SPActDirGroupUserSwitch);
                });
                // The collected error text is copied out only after the delegate has finished.
                SearchErrMsg = SearchErrMsgBuilder.ToString();
            }
            catch (Exception ex)
            {
                // Reached only when the elevated call itself throws. The builder is created at the
                // start of the method, so its text is what gets returned.
                if (SearchErrMsgBuilder == null)
                {
                    SearchErrMsg = string.Empty;
                }
                else
                {
                    SearchErrMsg = SearchErrMsgBuilder.ToString();
                }
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Exception encountered: " + ex.Message + "\r\n" + ex.StackTrace, SPActDirGroupUserSwitch);
            }

            isObjFound = objFound;
			// Only the context from the last GetGroup call is handed back. It may come from an
			// unsuccessful attempt, and the caller becomes responsible for disposing it.
			myPrincipalContext = adPrincipalContext;
			// The return type follows the mode: a DirectoryContext (possibly null) for domains, a
			// GroupPrincipal (possibly null) for groups.
			if (isActDirDomain)
			{
				return domainContext;
			}
			else
			{
                return group;

			}

        }
        /// <summary>
        /// Returns true for a null trust, or for one whose target name CoreCommon lists as
        /// excluded. Both cases are traced at Warning level.
        /// </summary>
        private static bool IsTrustedExcluded(TrustRelationshipInformation trustRel,
        ref List<string> excludedTusted, string forestName, string typeTrusted)
        {
            bool isExcluded = false;

            if (trustRel == null)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Searching for the " + forestName + "TrustRelationship - " + typeTrusted +
                " was Null .", SPActDirGroupUserSwitch);

                isExcluded = true;
            }

            else
            {
                if (CoreCommon.IsExcludedTrustedDomain(trustRel.TargetName, ref excludedTusted))
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Searching for the " + trustRel.TargetName + "TrustRelationship - " + typeTrusted +
                       " was Filtered .", SPActDirGroupUserSwitch);

                    isExcluded = true;
                }
            }
            return isExcluded;
        }
        /// <summary>
        /// Wraps Domain.GetDomain. On failure it logs the target and sets extDomain to null.
        /// Callers test extDomain, not the return value.
        /// </summary>
        private static bool TryGetDomain(DirectoryContext context, string targetTrusted, ref Domain extDomain)
        {
            bool bTryDomain = false;
            try
            {
                extDomain = Domain.GetDomain(context);
            }
            catch (Exception e)
            {
                string ex = "Trusted: " + targetTrusted + ":" + e.Message;
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, ex, SPActDirGroupUserSwitch);
                extDomain = null;
            }
            return bTryDomain;
        }
        /// <summary>
        /// Wraps Forest.GetForest. It returns true with the forest set on success, and false with
        /// forest null after logging the error.
        /// </summary>
        private static bool TryGetForest(DirectoryContext context, string targetTrusted, ref Forest forest)
        {
            bool bTryForest = false;
            try
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "The context object is " + (context != null ? "NOT" : "")
                    + " NULL. ", SPActDirGroupUserSwitch);
                forest = Forest.GetForest(context);
                bTryForest = true;
            }
            catch (Exception e)
            {
                string ex = "Trusted: " + targetTrusted + ":" + e.Message;
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, ex, SPActDirGroupUserSwitch);
                forest = null;
                bTryForest = false;
            }
            return bTryForest;
        }

        /// <summary>
        /// Reading Domains goes to the forest and can throw. In that case, or when the forest is
        /// null, the forest is treated as unusable, so the caller skips it instead of failing the
        /// stage.
        /// </summary>
        private static bool isValidForestDomains(Forest forest)
        {
            bool bValidForestDomains = false;
            if (forest == null)
            {
                bValidForestDomains = false;
            }
            else
            {
                try
                {
                    if (forest.Domains != null)
                    {
                        bValidForestDomains = true;
                    }
                }
                catch (Exception ex)
                {
                    bValidForestDomains = false;
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "unable to get forest.Domains" +
                        "\r\n" + ex.Message, SPActDirGroupUserSwitch);
                }
            }

            return bValidForestDomains;
        }

        /// <summary>
        /// Gets an AD-group's data as a <CODE>DataView</CODE> object
        /// </summary>
        /// <param name="GroupName">AD-group</param>
        /// <param name="SearchErrMsg">Auxiliary error message generated during the search</param> 
        /// <returns>AD-group's data as a <CODE>DataView</CODE> object</returns>
		public static DataView GetGroupData(string GroupName, ref string SearchErrMsg)
        {
            // Returns null without throwing when the group is not found. In that case SearchErrMsg
            // may hold the reasons.
            DataView tblView = null;
            DataTable tbl = null;
            // Group names already expanded. They stop the recursion from revisiting a nested group
            // and end membership cycles.
            List <string>ProcessedGroups = new List<string>();
            // Running group path such as "CORP\A->CORP\B". It is extended while nested groups are
            // expanded.
            StringBuilder grpath = new StringBuilder();
			// One entry per member SID, so a user reached through several nested groups appears
			// once, with every path.
			Dictionary<SecurityIdentifier, ActDirUserInfo> dict = new Dictionary<SecurityIdentifier, ActDirUserInfo>();
			
            bool isObjFound = false;
			PrincipalContext myPrincipalContext = null;
			GroupPrincipal group = null;
			try
			{
				// The table is created before the search so it exists whenever a group is found,
				// even one with no members.
				tbl = CreateGroupDataTable(TABLE_NAME);
				// Group mode of the forest-wide search. The cast yields null when the search
				// returns nothing.
				object domainData = GetActDirDomainData(GroupName, false, ref isObjFound, ref myPrincipalContext, ref SearchErrMsg);
				group = domainData as GroupPrincipal;
				if (group != null)
				{
					xcSecurity.RunWithElevatedPrivileges(delegate()
						{
							if (group != null && group.Members != null)
							{
								LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Preparing the group's data: Start.", SPActDirGroupUserSwitch);
                                // GroupName is passed as domainGroupName, which only the fallback
                                // LDAP path inside FillGroupDataDict reads.
                                FillGroupDataDict(GroupName, group, ref ProcessedGroups, ref grpath, ref dict);
								LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Preparing the group's data: End.", SPActDirGroupUserSwitch);
							}
							LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Preparing the data table: Start.", SPActDirGroupUserSwitch);
							// Converts the collected dictionary into rows, one per member SID.
							PrepareTable(dict, ref tbl);
							LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Preparing the data table: End. The table has " + tbl.Rows.Count.ToString() + " rows.", SPActDirGroupUserSwitch);

						});
					if (tbl != null)
					{
						tblView = tbl.DefaultView;
						// Sorts the view by the Name column (COL_FUll_NAME). The underlying table
						// keeps insertion order.
						tblView.Sort = "Name ASC";
					}
				}
			}
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Exception encountered: " + ex.Message + "\r\n" + ex.StackTrace, SPActDirGroupUserSwitch);
                // Every failure is wrapped in ControlPointException with the search error text
                // attached. Only a missing group returns null instead.
                throw new Belvovan.CommonCore.ControlPointException("Cannot get the members of the group " + GroupName + " possibly because of network or permissions problems.\r\n" + SearchErrMsg + "\r\n\r\n", ex);
            }
			finally
			{
				// The context returned by the search and the group are disposed here on every
				// path, because GetActDirDomainData hands ownership to this method.
				if (myPrincipalContext != null) myPrincipalContext.Dispose();
				if (group != null) group.Dispose();
			}
            return tblView;

        }

		/// <summary>
		/// Gets the data (<CODE>DirectoryContext</CODE>) about an AD-domain 
		/// </summary>
		/// <param name="domainName">AD-domain</param>
		/// <param name="isDomainFound">A value indicating if the domain is found externally</param>
		/// <param name="domainDirContext">An output value containing the <CODE>DirectoryContext</CODE> all the way used to get to the group</param>
		/// <param name="SearchErrMsg">Auxiliary error message generated during the search</param>
		public static void GetDomainInfo(string domainName, ref bool isDomainFound, ref DirectoryContext domainDirContext, ref string SearchErrMsg)
		{
			PrincipalContext myPrincipalContext = null;
			try
			{
				// Domain mode of the forest-wide search. domainDirContext becomes null when
				// nothing was found, since a null result yields null from the cast.
				object domainData = GetActDirDomainData(domainName, true, ref isDomainFound, ref myPrincipalContext, ref SearchErrMsg);
				domainDirContext = domainData as DirectoryContext;
			}
			finally
			{
				// The principal context is not used in domain mode but is still disposed if one
				// was created.
				if (myPrincipalContext != null) myPrincipalContext.Dispose();
			}
		}


        /// <summary>
        /// Returns the sAMAccountNames in the context's domain that match searchPattern, where '*'
        /// is kept as a wildcard. searchTotalCount is the raw result count, which includes the
        /// Builtin groups that get skipped. Errors are reported in errText, never thrown. A null
        /// context or an empty pattern gives an empty list with a count of 0.
        /// </summary>
        public static List<string> GetWildCardSearchResults(DirectoryContext domainContext, string searchPattern, 
            bool isUserSearch,
            int searchSizeLimit, ref int searchTotalCount, ref string errText)
        {
            searchTotalCount = 0;
            errText = string.Empty;
            List<string> ret = new List<string>();
            string pattern = string.IsNullOrEmpty(searchPattern) ? string.Empty : searchPattern.Trim();
            // Zero or a negative value means no limit on the returned list.
            int sizeLimit = (searchSizeLimit <= 0) ? 0 : searchSizeLimit;
            int totalFound = 0;
            string errorMsg = string.Empty;
            Domain d = null;
            DirectoryEntry de = null;
            string[] loadProps = new string[] { "samaccountname" };
            // Users need objectClass user and objectCategory person. Groups need objectCategory
            // group. For example, the pattern "j*(a)" becomes sAMAccountName=j*\28a\29, so the
            // wildcard survives while the parentheses cannot close the filter early.
            string filter = isUserSearch ? "(&(objectClass=user)(objectCategory=person)(sAMAccountName=" + EscapeLdapFilterValue(pattern) + "))" 
                : "(&(objectCategory=group)(sAMAccountName=" + EscapeLdapFilterValue(pattern) + "))";

            if (domainContext != null)
            {
                xcSecurity.RunWithElevatedPrivileges(delegate()
                {
                    try
                    {
                        // Each failing step leaves its object null, records its message (the last
                        // message wins) and lets the later steps skip themselves.
                        d = Domain.GetDomain(domainContext);
                    }
                    catch (Exception ex)
                    {
                        d = null;
                        errorMsg = "Error while getting the domain object for the specified context: " + ex.ToString();
                        LogWildCardSearchError(errorMsg);
                    }
                    if (d != null)
                    {
                        try
                        {
                            de = d.GetDirectoryEntry();
                        }
                        catch (Exception ex)
                        {
                            de = null;
                            errorMsg = "Error while retrieving a DirectoryEntry object: " + ex.ToString();
                            LogWildCardSearchError(errorMsg);
                        }
                    }
                    if (de != null && !string.IsNullOrEmpty(pattern))
                    {
                        try
                        {
                            using (DirectorySearcher ds = new DirectorySearcher(de, filter, loadProps))
                            {
                                // A page size turns on paged search. The size limit of PageSize +
                                // 1, which is 1001, caps the total, so totalFound is never more
                                // than 1001.
                                ds.PageSize = 1000;
                                ds.SizeLimit = ds.PageSize + 1;
                                using (var results = ds.FindAll())
                                {
                                    // Count enumerates the whole result collection once. Its value
                                    // goes out through searchTotalCount.
                                    totalFound = results.Count;
                                    int counter = 0;
                                    foreach (SearchResult r in results)
                                    {
                                        if (r != null)
                                        {
                                            // Groups whose path contains ",cn=builtin," are
                                            // skipped. For example,
                                            // ".../CN=Administrators,CN=Builtin,DC=corp,DC=com" is
                                            // left out of group searches.
                                            if (isUserSearch || !(r.Path.ToLower()).Contains(",cn=builtin,"))
                                            {
                                                // counter counts only names actually added. With
                                                // sizeLimit 50 the loop stops after the 50th name,
                                                // while totalFound still reports the full count.
                                                if (sizeLimit != 0 && counter >= sizeLimit) break;
                                                ret.Add((r.Properties["sAMAccountName"][0]).ToString());
                                                counter++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errorMsg = "Error while getting the search results: " + ex.ToString();
                            LogWildCardSearchError(errorMsg);
                        }
                        finally
                        {
                            // The search root entry is disposed whatever the outcome of the
                            // search.
                            de.Dispose();
                        }
                    }
                });
            }
            searchTotalCount = totalFound;
            errText = errorMsg;
            return ret;
        }

        /// <summary>
        /// Escapes the characters that would change the structure of an LDAP filter; the '*' wildcard is kept
        /// </summary>
        /// <param name="value">The value to be placed into an LDAP filter</param>
        /// <returns>The escaped value</returns>
        private static string EscapeLdapFilterValue(string value)
        {
            // A null or empty input gives an empty string.
            if (string.IsNullOrEmpty(value)) return string.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                // Backslash, parentheses and NUL become the \XX hex escapes used by LDAP filter
                // syntax. For example, "a(b)*" becomes "a\28b\29*". The '*' falls through to the
                // default case and stays a wildcard.
                switch (ch)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }

        private static void LogWildCardSearchError(string errorMsg)
        {
            // Every wildcard-search failure is written at Error level with the same numeric id and
            // a "GetWildCardSearchResults:" prefix.
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                "GetWildCardSearchResults: " + errorMsg, SPActDirGroupUserSwitch, 640);
        }

	    #endregion

        #region Helper Methods
        /// <summary>
        /// Builds the empty four-column table that PrepareTable fills. DomainName is the only
        /// column that rejects DBNull, so every row must set it.
        /// </summary>
        private static DataTable CreateGroupDataTable(string TableName)
        {
            DataTable tbl = new DataTable(TableName);
#region Table Columns
            tbl.Columns.Add(COL_DOMAIN_NAME, Type.GetType("System.String"));
            tbl.Columns[COL_DOMAIN_NAME].AllowDBNull = false;
            tbl.Columns[COL_DOMAIN_NAME].MaxLength = COL_DOMAIN_NAME_MAXLEN;
            tbl.Columns.Add(COL_FUll_NAME, Type.GetType("System.String"));
            tbl.Columns[COL_FUll_NAME].AllowDBNull = true;
            tbl.Columns[COL_FUll_NAME].MaxLength = COL_FUll_NAME_MAXLEN;
            tbl.Columns.Add(COL_MEMBER_OF, Type.GetType("System.String"));
            tbl.Columns[COL_MEMBER_OF].AllowDBNull = true;
            tbl.Columns[COL_MEMBER_OF].MaxLength = COL_MEMBER_OF_MAXLEN;
            tbl.Columns.Add(COL_EMAIL_ADDR, Type.GetType("System.String"));
            tbl.Columns[COL_EMAIL_ADDR].AllowDBNull = true;
            tbl.Columns[COL_EMAIL_ADDR].MaxLength = COL_EMAIL_ADDR_MAXLEN;
#endregion
            return tbl;
        }
        
        /// <summary>
        /// Builds NETBIOS\sam for a user, for example "CORP\jdoe" for DN "CN=John
        /// Doe,OU=Staff,DC=corp,DC=example,DC=com". It returns an empty string when the DN has no
        /// DC components.
        /// </summary>
        private static string GetUserAccountName(UserPrincipal User)
        {
            string AccountName = string.Empty;
            //We do not use UserPrincipal.UserPrincipalName since it might not be available
            string UserName = User.UserPrincipalName == null ? User.Name : User.UserPrincipalName;
            // Falls back to the display name when the SAM name is missing.
            string UserSamName = User.SamAccountName == null ? User.Name : User.SamAccountName;
            // Cut to 20 characters, the classic pre-Windows 2000 logon name length. For example, a
            // 25-character name keeps its first 20.
            if (UserSamName.Length > 20)
            {
                UserSamName = UserSamName.Substring(0, 20);
            }
            string UserFqdn = GetFQDNFromDistinguishedName(User.DistinguishedName); 
            if (!string.IsNullOrEmpty(UserFqdn))
            {
                // The NETBIOS part comes from the DomainMapping setting or from the first DNS
                // label, so its case follows the setting or the DN.
                AccountName = GetNETBIOSDomainNameFromConfigSettings(UserFqdn) 
                    + "\\" + UserSamName;
            }
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetUserAccountName: UserPrincipalName (not used) is: " + UserName + " Username (common name)"
                + User.Name + " SamAccountName is: " + UserSamName + " FullyQualifiedDomainName:" + UserFqdn + " Calculated NETBIOS domain\\username: "
                + AccountName, SPActDirGroupUserSwitch);
            return AccountName;
        }



        /// <summary>
        /// Returns NETBIOS\CN when useCommonName is set and NETBIOS\SAM otherwise. For example,
        /// "CN=Sales,OU=Groups,DC=corp,DC=example,DC=com" gives "corp\Sales" when there is no
        /// mapping. It returns empty for a null group or a DN without DC parts. GetGroup's name
        /// check compares both forms.
        /// </summary>
        private static string GetQualifiedGroupName(GroupPrincipal group, bool useCommonName)
        {
            string GroupName = string.Empty;
            if (group != null)
            {
                string GroupCommonName = useCommonName ? group.Name : group.SamAccountName;
                string GroupFqdn = GetFQDNFromDistinguishedName(group.DistinguishedName);
                if (!string.IsNullOrEmpty(GroupFqdn))
                {
                    GroupName = GetNETBIOSDomainNameFromConfigSettings(GroupFqdn) + "\\" + GroupCommonName;
                }
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetQualifiedGroupName: GroupName (common name) (this is used): " + GroupCommonName 
                    + " GroupSAMAccountName=" + group.SamAccountName + " FullyQualifiedDomainName:" + GroupFqdn + " Calculated NETBIOS domain\\groupname: "
                    + GroupName, SPActDirGroupUserSwitch);
            }
            return GroupName;
        }

        /// <summary>
        /// Gets the DNS domain name from a DistinguishedName
        /// </summary>
        /// <param name="dn">DistinguishedName</param>
        /// <returns>DNS domain name</returns>
        private static string GetFQDNFromDistinguishedName(string dn)
        {
            if (string.IsNullOrEmpty(dn))
            {
                return "";
            }
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetFQDNFromDistinguishedName: " + dn, SPActDirGroupUserSwitch);
            // The split is case-sensitive on ",DC=". For example,
            // "CN=Sales,OU=Groups,DC=corp,DC=example,DC=com" gives ["CN=Sales,OU=Groups", "corp",
            // "example", "com"], where element 0 is the object's own path and is dropped.
            string[] s = dn.Split(new string[] { ",DC=" }, StringSplitOptions.RemoveEmptyEntries);
            // With no ",DC=" separator there is a single element, and the result is empty.
            if (s.Length <= 1)
            {
                return "";
            }
            string fqdn = s[1];
            // Joins the remaining labels with dots, so the example becomes "corp.example.com".
            for (int i = 2; i <= s.GetUpperBound(0); i++)
            {
                fqdn = fqdn + "." + s[i];
            }
            return fqdn;
        }

        /// <summary>
        /// Gets the NETBIOS domain name for the specified fully qualified domain name from the SP <CODE>DomainMapping</CODE> settings
        /// </summary>
        /// <param name="fQDN">Fully qualified domain name</param>
        /// <returns>NETBIOS domain name</returns>
        private static string GetNETBIOSDomainNameFromConfigSettings(string fQDN)
        {
            if (string.IsNullOrEmpty(fQDN)) { return ""; }
            string retVal = string.Empty;
            // The mapping is parsed only while the static map is empty and the setting is
            // non-empty. After that, the cached map serves every call.
            if (!string.IsNullOrEmpty(Belvovan.CommonCore.xcCache.GetAppSettings("DomainMapping", false)) && domainMappings.Count == 0)
            {
                Belvovan.Core.Logic.ConfSetMethods.GetDictionaryOfDomainMappings(Belvovan.CommonCore.xcCache.GetAppSettings("DomainMapping", false), ref domainMappings);
            }
            if (domainMappings.Count > 0)
            {
                // Keys are NETBIOS names and values are fully qualified names. The loop does not
                // break, so when several keys map to the same name, the last one enumerated is
                // returned.
                foreach (string domain in domainMappings.Keys)
                {
                    if ((!string.IsNullOrEmpty(domainMappings[domain])) && domainMappings[domain].ToUpper() == fQDN.ToUpper())
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetNETBIOSDomainNameFromConfigSettings: "
                            + "Evaluated correct domainName: " + domain, SPActDirGroupUserSwitch);
                        retVal = domain;
                    }
                }
            }
            // Without a mapping, the first DNS label is used. For example, "corp.example.com"
            // gives "corp" in its original case. A name with no dot gives an empty string, which
            // leads to qualified names such as "\Sales".
            if (string.IsNullOrEmpty(retVal))
            {
                int pos = fQDN.IndexOf(".");
                if (pos >= 0)
                {
                    retVal = fQDN.Substring(0, pos);
                }
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetNETBIOSDomainNameFromConfigSettings1: "
                    + "Evaluated correct domainName: " + retVal, SPActDirGroupUserSwitch);
            }
            return retVal;
        }

        /// <summary>
        /// Gets an <CODE>ActDirUserInfo</CODE> that containes the AD-user data from a domain group
        /// </summary>
        /// <param name="user">AD-user</param>
        /// <param name="domainGroupName">AD-group</param>
        /// <returns>AD-user data</returns>
        public static ActDirUserInfo FillGroupDataDict(string user, string domainGroupName)
        {
            // Returns the record for user collected while expanding domainGroupName, or null when
            // the user resolves but is not among the group's flattened members.
            ActDirUserInfo userInfo = null;
            try
            {
				PrincipalContext adPrincipalContext = null;
				StringBuilder SearchErrMsgBuilder = new StringBuilder();
				string tranformedGroupName = GetTransformedGroupName(domainGroupName, string.Empty);
				// The group is looked up only in the default domain, since the domain is null, and
				// so must pass GetGroup's qualified-name check there.
				GroupPrincipal group = GetGroup(null, tranformedGroupName, false, ref adPrincipalContext, ref SearchErrMsgBuilder);
                List<string> ProcessedGroups = new List<string>();
                StringBuilder grpath = new StringBuilder();
                Dictionary<SecurityIdentifier, ActDirUserInfo> dict = new Dictionary<SecurityIdentifier, ActDirUserInfo>();
                // An empty domainGroupName is passed, so if enumerating Members fails, the
                // SID-based fallback inside cannot build its LDAP path and only logs. A null group
                // returns the empty dictionary.
                dict = FillGroupDataDict("", group, ref ProcessedGroups, ref grpath, ref dict);

                string userDomainName = null;
				string reqdGrpDomainName = null;
				string searchDomainName = null;
				// Takes the upper-cased domain part of a DOMAIN\name user. For example,
				// "emea\jdoe" gives "EMEA".
				if (!string.IsNullOrEmpty(user) && user.IndexOf("\\") > 0)
				{
					userDomainName = user.Substring(0, user.IndexOf("\\")).ToUpper();
				}
				if (!string.IsNullOrEmpty(domainGroupName) && domainGroupName.IndexOf("\\") > 0)
				{
					reqdGrpDomainName = domainGroupName.Substring(0, domainGroupName.IndexOf("\\")).ToUpper();
				}
				// The user is searched in their own domain only when it differs from the group's
				// domain. For example, EMEA\jdoe against CORP\Sales searches "EMEA". Otherwise
				// searchDomainName stays null and the default domain is used.
				if (!string.IsNullOrEmpty(userDomainName) && !string.IsNullOrEmpty(reqdGrpDomainName)
					&& userDomainName != reqdGrpDomainName)
				{
					searchDomainName = userDomainName;
				}

                Principal principal = GetUser(searchDomainName, user, false, ref adPrincipalContext, ref SearchErrMsgBuilder);
                //This value was found in earlier call to FillGroupDataDict
                if (principal != null)
                {
                    // Lookup by SID. A user who resolves but was not collected leaves userInfo
                    // null.
                    dict.TryGetValue(principal.Sid, out userInfo);
                }
                else
                {
                    // An unresolvable user still gets a record, with the raw name as both name and
                    // account and an empty email.
                    userInfo = new ActDirUserInfo(user, user, string.Empty);
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "Could not obtain detailed Active Directory information for the user " + user, SPActDirGroupUserSwitch);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return userInfo;
        }
        
        /// <summary>
        /// Fills a <CODE>Dictionary</CODE> object with the data of all the users that are members of a group
        /// </summary>
        /// <param name="domainGroupName">AD-group</param>
        /// <param name="group">The <CODE>DataView</CODE> object which contains the users that are members of the specified group</param>
        /// <param name="ProcessedGroups">A list of <CODE>string</CODE>s containing all the processed groups as of the moment the method was initially called</param>
        /// <param name="grpath">The path to the group in the AD</param>
        /// <param name="dict">The <CODE>Dictionary</CODE> object to be filled with the data about all the members of a group</param>
        /// <returns>The filled <CODE>Dictionary</CODE> object</returns>
        private static Dictionary<SecurityIdentifier, ActDirUserInfo> FillGroupDataDict(string domainGroupName, GroupPrincipal group,
            ref List<string> ProcessedGroups, ref StringBuilder grpath, ref Dictionary<SecurityIdentifier, ActDirUserInfo> dict)
        {
            // Recursively adds the members of a security group to dict. Groups that are not
            // security groups, or have null Members, are ignored, including the top-level one.
            // When normal enumeration throws, members are enumerated again over ADSI by the
            // group's SID.
            ActDirUserInfo uinfo = null;
            if (group != null)
            {
                if (group.Members != null)
                {
                    if (group.IsSecurityGroup != null && group.IsSecurityGroup == true)
                    {

                        // The key is the group's Name, not its SID, so a later group with the same
                        // Name is treated as already processed.
                        ProcessedGroups.Add(group.Name);
                        // Extends the shared path. For example, "CORP\A" becomes "CORP\A->CORP\B"
                        // when B is expanded from A.
                        if (grpath.Length > 0)
                        {
                            grpath.Append("->");
                        }
                        grpath.Append(GetQualifiedGroupName(group, true));
                        // Snapshot of this group's path. Its members are tagged with it, and
                        // GetPrincipalData restores grpath to it after each nested group.
                        string localPath = grpath.ToString();
                        try
                        {
                            // Members processed before an exception stay in dict. The fallback
                            // below then enumerates the whole group again.
                            foreach (Principal member in group.Members)
                            {
                                GetPrincipalData(ref ProcessedGroups, ref grpath, ref dict, ref uinfo, localPath, member);
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Inside anException - FillGroupDataDict: group=" + group.Name.ToString() + " exception= " + ex.ToString(), SPActDirGroupUserSwitch, 641);
                            try
                            {
                                DirectoryEntry de = null;
                                try
                                {
                                    string grpSid = group.Sid.ToString();
                                    string strPath = string.Empty;
                                    string domainName = string.Empty;
                                    string objName = string.Empty;
                                    // For "CORP\Sales" the domain is "corp". For nested groups
                                    // domainGroupName is empty, so the exception below fires and
                                    // de stays null.
                                    domainName = GetDomainAndObjName(domainGroupName, out objName);
                                    if (!string.IsNullOrEmpty(domainName))
                                    {
                                        strPath = "LDAP://" + domainName + string.Format("/<SID={0}>", grpSid);    // XPSUPPORT-1031
                                    }
                                    else
                                    {
                                        throw new Exception("The domainName could not be sorted from the domainGroupName");
                                    }
                                    if (string.IsNullOrEmpty(domainName) && string.IsNullOrEmpty(grpSid))
                                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "SID is null or Empty ", SPActDirGroupUserSwitch, 642);
                                    else
                                        de = new DirectoryEntry(strPath);
                                }
                                catch (Exception exDirectoryEntry)
                                {
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Failed to create a DirectoryEntry using a path for domainName and groupSID. " + exDirectoryEntry.ToString(), SPActDirGroupUserSwitch, 643);
                                }
                                if (de != null)
                                {
                                    // Invoke("Members") calls the ADSI group's Members method,
                                    // whose enumeration yields one native object per member, each
                                    // wrapped here in a DirectoryEntry.
                                    IEnumerable members = de.Invoke("Members", null) as IEnumerable;
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Members are invoked without an error ", SPActDirGroupUserSwitch, 644);
                                    if (members != null)
                                    {
                                        foreach (object member in members)
                                        {
                                            DirectoryEntry user = new DirectoryEntry(member);
                                            // The binary objectSid is turned into a
                                            // SecurityIdentifier and translated to a DOMAIN\name
                                            // NTAccount. A translation failure goes to the outer
                                            // catch, which logs it and stops processing the
                                            // remaining members.
                                            SecurityIdentifier sid = new SecurityIdentifier((byte[])user.InvokeGet("objectSid"), 0);

                                            Type ntType = typeof(NTAccount);
                                            NTAccount account = (NTAccount)sid.Translate(ntType);
                                            string domainDNS = string.Empty;
                                            string religibilityCheckGroupName = string.Empty;

                                            // The returned domain and the name part written to
                                            // religibilityCheckGroupName are both lowercased. For
                                            // example, "EMEA\jdoe" gives "emea" and "jdoe".
                                            domainDNS = GetDomainAndObjName(account.ToString(), out religibilityCheckGroupName);
                                            try
                                            {
                                                bool foundPrincipalContext = false;
                                                PrincipalContext pC = null;
                                                // The first attempt is a context for the account's
                                                // own domain, bound as the current identity. A
                                                // domain with whitespace gets no context.
                                                if (!domainDNS.Any(char.IsWhiteSpace))
                                                {
                                                    pC = new PrincipalContext(ContextType.Domain, domainDNS);
                                                }
                                                try
                                                {
                                                    // Reading ConnectedServer forces a bind. A throw or
                                                    // an empty value means this context is not usable.
                                                    if (pC != null && !string.IsNullOrEmpty(pC.ConnectedServer))
                                                    {
                                                        foundPrincipalContext = true;
                                                    }
                                                }
                                                catch
                                                {
                                                    foundPrincipalContext = false;
                                                }
                                                if (!foundPrincipalContext)        // if pc is not empty, but can't connect to the server. force pC to null.
                                                {
                                                    // If the account's own domain could not be bound,
                                                    // credentials for remote forests are tried through
                                                    // GetPrincipalContextForRemoteForests.
                                                    xcSecurity.RunWithElevatedPrivileges(
                                                        delegate ()
                                                        {
                                                            GetPrincipalContextForRemoteForests(account.ToString(), ref foundPrincipalContext, ref pC);
                                                        }
                                                    );
                                                }
                                                // Checked again because the remote attempt can
                                                // replace pC without setting the flag, or leave it
                                                // unbound.
                                                try
                                                {
                                                    if (pC != null && !string.IsNullOrEmpty(pC.ConnectedServer))
                                                    {
                                                        foundPrincipalContext = true;
                                                    }
                                                }
                                                catch
                                                {
                                                    foundPrincipalContext = false;
                                                }
                                                if (foundPrincipalContext)
                                                {
                                                    // Resolved by SID string and handled like a normal
                                                    // member. If FindByIdentity returns null,
                                                    // GetPrincipalData adds nothing.
                                                    Principal principal = Principal.FindByIdentity(pC, sid.Value);
                                                    GetPrincipalData(ref ProcessedGroups, ref grpath, ref dict, ref uinfo, localPath, principal);
                                                }
                                                else
                                                {
                                                    // Members that cannot be resolved still get a
                                                    // minimal record under their SID, with the
                                                    // translated account name and no email.
                                                    uinfo = new ActDirUserInfo(religibilityCheckGroupName, account.ToString(), "");
                                                    uinfo.AddGroupName(localPath);
                                                    uinfo.GroupHierarchy = grpath;
                                                    dict.Add(sid, uinfo);
                                                }
                                            }
                                            catch
                                            {
                                                // Any failure while binding or resolving falls back
                                                // to the same minimal record and is logged at Error
                                                // level.
                                                uinfo = new ActDirUserInfo(religibilityCheckGroupName, account.ToString(), "");
                                                uinfo.AddGroupName(localPath);
                                                uinfo.GroupHierarchy = grpath;
                                                dict.Add(sid, uinfo);
                                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Failed at PrinicpalContext ", SPActDirGroupUserSwitch, 645);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "DE is null.", SPActDirGroupUserSwitch, 646);
                                }
                            }
                            catch (Exception ex1)
                            {
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Failed while enumerating members. " + ex1.ToString(), SPActDirGroupUserSwitch, 647);
                            }
                        }
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Gets the AD-user data from an AD-group
        /// </summary>
        /// <param name="ProcessedGroups">A list of <CODE>string</CODE>s containing all the processed groups as of the moment the method was initially called</param>
        /// <param name="grpath">The path to the group in the AD</param>
        /// <param name="dict">The <CODE>Dictionary</CODE> object to be filled with the data about all the members of a group</param>
        /// <param name="uinfo">An <CODE>ActDirUserInfo</CODE> object containing specific info about AD users</param>
        /// <param name="localPath">The local, relative group path</param>
        /// <param name="member">The <CODE>Principal</CODE> object representing a member of the group</param>
        private static void GetPrincipalData(ref List<string> ProcessedGroups, ref StringBuilder grpath, ref Dictionary<SecurityIdentifier,
            ActDirUserInfo> dict, ref ActDirUserInfo uinfo, string localPath, Principal member)
        {
            // Only users and groups are handled. Computer principals and other types match neither
            // cast and are skipped.
            UserPrincipal aUser = member as UserPrincipal;
            GroupPrincipal NestedGroup = member as GroupPrincipal;
            if (aUser != null)
            {
                // A user already seen through another group keeps one record and gains this group
                // path. For example, a user in A and in A's nested B ends up with both "CORP\A"
                // and "CORP\A->CORP\B".
                if (dict.TryGetValue(aUser.Sid, out uinfo))
                {
                    uinfo.AddGroupName(localPath);
                    uinfo.GroupHierarchy = grpath;
                    dict[aUser.Sid] = uinfo;
                }
                else
                {
                    // A new record takes the display name, NETBIOS\sam and email.
                    uinfo = new ActDirUserInfo(aUser.Name, GetUserAccountName(aUser), aUser.EmailAddress);
                    uinfo.AddGroupName(localPath);
                    uinfo.GroupHierarchy = grpath;
                    dict.Add(aUser.Sid, uinfo);
                }
            }
            else if (NestedGroup != null)
            {
                //First traverse the nested group recursively
                if (NestedGroup.IsSecurityGroup != null && NestedGroup.IsSecurityGroup == true)
                {
                    // The Name check stops revisits and cycles. For example, A containing B, and B
                    // containing A, stops at the second A.
                    if (ProcessedGroups.IndexOf(NestedGroup.Name) < 0)
                    {
                        FillGroupDataDict(string.Empty, NestedGroup, ref ProcessedGroups, ref grpath, ref dict);
                        // After the recursion, the caller's grpath is replaced by a fresh builder
                        // holding this group's path. For example, when A holds B and C, C's path
                        // becomes "CORP\A->CORP\C" rather than "...->CORP\B->CORP\C".
                        grpath = new StringBuilder(localPath);
                    }
                }

            }
        }

        /// <summary>
        ///  Gets the <CODE>PrincipalContext</CODE> for users from remote AD Forests
        /// </summary>
        /// <param name="domainObjName">AD Domain name</param>
        /// <param name="found">A value indicating if the <CODE>PrincipalContext</CODE> was found</param>
        /// <param name="principalContext">Output value containing the <CODE>PrincipalContext</CODE></param>
        private static void GetPrincipalContextForRemoteForests(string domainObjName, ref bool found, ref PrincipalContext principalContext)
        {
            // domainObjName is DOMAIN\name. A name without exactly one backslash leaves found and
            // principalContext untouched.
            string objectName = string.Empty;
            string domainName = GetDomainAndObjName(domainObjName, out objectName);
            if (!string.IsNullOrEmpty(domainName))
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PrincipalContect testing in effect --- ", Traverse.TraverseTimingSwitch);
                Domain CurrentDomain = Belvovan.Core.Logic.ActDirGroupUserSupport.GetDomain();
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Getting the current domain of the user running this report. Domain is " + CurrentDomain.Name, Traverse.TraverseTimingSwitch);
                Dictionary<string, string> forestDict = new Dictionary<string, string>();
                // The merged dictionary of all forests is used both to find the current domain's
                // NETBIOS name and to look up remote credentials.
                forestDict = GetAllForestsDict();
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Got all forstDict and the count is " + forestDict.Count +
                    ". They are enumerated with SPActDirGroupSwitch.", Traverse.TraverseTimingSwitch);
                // A credentialed context is built only when the account's domain differs from the
                // current domain's NETBIOS name, or when the operations account is on. For
                // example, current "corp.example.com" maps to "CORP", which differs from "emea" in
                // "emea\jdoe", so the method goes on. A failed dictionary lookup throws to the
                // caller.
                if (string.Compare(forestDict[CurrentDomain.Name].ToLower(), domainName.ToLower()) != 0 || Belvovan.Core.Logic.ActDirGroupUserSupport.useOperationsAccount == true)
                {
                    string uName = string.Empty;
                    string pass = string.Empty;

                    Dictionary<string, string> tmp = new Dictionary<string, string>();

                    try
                    {
                        // Credentials are fetched only on a cache miss for this domain.
                        if (!alreadyFetchedCredentials.ContainsKey(domainName))
                        {
                            Belvovan.Core.Logic.Operations.PermissionsOperationBase.GetRemoteForestUnamePass(domainName, forestDict, out uName, out pass);
                            // If no password was found and the operations account is on, the
                            // operator's credentials are used. domainName then becomes the
                            // operator's domain, which is used both as the cache key and as the
                            // domain bound below.
                            if (string.IsNullOrEmpty(pass) && Belvovan.Core.Logic.ActDirGroupUserSupport.useOperationsAccount)
                            {
                                Belvovan.AdminUtils.ADCredentials credentials = Belvovan.AdminUtils.CPOperator.GetOperator();
                                if (!string.IsNullOrEmpty(credentials.Password))
                                {
                                    uName = credentials.Username;
                                    pass = credentials.Password;
                                    domainName = credentials.Domain;
                                }
                            }
                            // Nothing is cached when the password is empty, so the next call for
                            // this domain fetches again.
                            if (string.IsNullOrEmpty(pass))
                            {
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetRemoteForestUnamePass: UserName is not found", Traverse.TraverseTimingSwitch);
                            }
                            else
                            {
                                tmp.Add(uName, pass);
                                alreadyFetchedCredentials.Add(domainName, tmp);
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "GetRemoteForestUnamePass: UserName found is - " + uName + "Password is " + (string.IsNullOrEmpty(pass) ? "" : "not ") + "empty", Traverse.TraverseTimingSwitch);
                            }
                        }
                        else
                        {
                            try
                            {
                                // Each cached value holds one entry: the user name is its key and
                                // the password its value.
                                tmp = alreadyFetchedCredentials[domainName];
                                uName = tmp.Keys.First();
                                pass = tmp[uName];
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "from the already fetched data: UserName found is - " + uName + "Password is " + (string.IsNullOrEmpty(pass) ? "" : "not ") + "empty", Traverse.TraverseTimingSwitch);
                            }
                            catch (Exception ex)
                            {
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Exception in username key. - " + ex.Message + ex.StackTrace, Traverse.TraverseTimingSwitch);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, ex.Message ?? "", Traverse.TraverseTimingSwitch);
                    }

                    try
                    {
                        // A domain with whitespace falls back to the default domain, bound as the
                        // current identity.
                        if (!domainName.Any(char.IsWhiteSpace))
                        {
                            // Without a complete user name and password, the context binds as the
                            // current identity.
                            if (string.IsNullOrEmpty(uName) || string.IsNullOrEmpty(pass))
                            {
                                principalContext = new PrincipalContext(ContextType.Domain, domainName);
                                // Reading ConnectedServer forces the bind. Exceptions are only
                                // logged, so found can stay false while principalContext is
                                // non-null, which is why the caller checks again.
                                if (!string.IsNullOrEmpty(principalContext.ConnectedServer))
                                {
                                    found = true;
                                }
                            }
                            else
                            {
                                principalContext = new PrincipalContext(ContextType.Domain, domainName, uName, pass);
                                if (!string.IsNullOrEmpty(principalContext.ConnectedServer))
                                {
                                    found = true;
                                }
                            }
                        }
                        else
                        {
                            principalContext = new PrincipalContext(ContextType.Domain);
                            if (!string.IsNullOrEmpty(principalContext.ConnectedServer))
                            {
                                found = true;
                            }
                        }
                    }
                    catch (System.DirectoryServices.DirectoryServicesCOMException e)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "COMException thrown - directory not found " + e.Message, Traverse.TraverseTimingSwitch);
                    }
                    catch (Exception e)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Some other exception thrown in other domain - " + e.Message, Traverse.TraverseTimingSwitch);
                    }

                }
                else
                {
                    // Same-domain accounts return without creating a context, leaving the caller's
                    // pC and found as they were.
                    return;
                }
            }
        }

        /// <summary>
        ///  Gets a <CODE>string</CODE> array containing the AD Domain (DNS domain name formatted in a different way) and the user name for a specified user or group
        /// </summary>
        /// <param name="objFullName">A compound <CODE>string</CODE> containing the AD Domain and the user or group name plus a separating character</param>
        /// <returns> A <CODE>string</CODE> array containing the AD Domain (DNS domain name formatted in a different way) and the user name for a specified user or group</returns>
        private static string GetDomainAndObjName(string objFullName, out string objName)
        {
            // Splits on the backslash and needs exactly two parts, both lowercased. For example,
            // "CORP\Sales" gives domain "corp" and name "sales". "Sales" or "A\B\C" give empty
            // strings for both.
            string[] parts = objFullName.Split("\\".ToCharArray());
            string domainName = string.Empty;
            objName = string.Empty;
            if (parts.Count() == 2)
            {
                domainName = parts[0].ToLower();
                objName = parts[1].ToLower();
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "domainName= " + domainName + "userName= " + objName, SPActDirGroupUserSwitch);
            }

            return domainName;
        }

        /// <summary>
        /// Fills a <CODE>DataTable</CODE> object with the AD-users data contained into a <CODE>Dictionary</CODE> object
        /// </summary>
        /// <param name="dict">The <CODE>Dictionary</CODE> object containing the AD-users data</param>
        /// <param name="tbl">The <CODE>DataTable</CODE> object to be populated</param>
        private static void PrepareTable(Dictionary<SecurityIdentifier, ActDirUserInfo> dict, ref DataTable tbl)
        {
            // One row per SID. Name, account and email are copied as they are, and the group paths
            // are joined by GetContainerGroups.
            DataRow row = null;
            foreach (KeyValuePair<SecurityIdentifier, ActDirUserInfo> p in dict)
            {
                ActDirUserInfo uinfo = p.Value;
                row = tbl.NewRow();
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enumerating dict user: " + uinfo.Name + " " + uinfo.AccountName, SPActDirGroupUserSwitch);
                string containerGroups = uinfo.GetContainerGroups();
                // Cut to the column limit so the assignment does not fail. For example, 4,500
                // characters of group paths keep the first 4,000.
                if (containerGroups.Length > COL_MEMBER_OF_MAXLEN)
                {
                    containerGroups = containerGroups.Substring(0, COL_MEMBER_OF_MAXLEN);
                }
                row[COL_FUll_NAME] = uinfo.Name;
                row[COL_DOMAIN_NAME] = uinfo.AccountName;
                row[COL_MEMBER_OF] = containerGroups;
                row[COL_EMAIL_ADDR] = uinfo.EmailAddr;
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Enumerating dict user is a member of  " + containerGroups, SPActDirGroupUserSwitch);
                tbl.Rows.Add(row);

            }
        }
        #endregion

        /// <summary>
		/// Gets the members (<CODE>List<string></CODE>) of a group in Active Directory
		/// </summary>
		/// <param name="ADGroup">AD-group</param>
		/// <returns>A <CODE>List<string></CODE> containing members of the group</returns>
		public static List<string> GetADGroupUsers(string ADGroup, bool IgnoreMemberNumLimitation, ref bool ProblemEncountered)
		{
			// Same as the overload below, without collecting display names.
			return GetADGroupUsers(ADGroup, IgnoreMemberNumLimitation, ref ProblemEncountered, null);
		}

        /// <summary>
        /// Gets the members (<CODE>List<string></CODE>) of a group in Active Directory
        /// </summary>
        /// <param name="ADGroup">AD-group</param>
        /// <param name="DisplayNames">If not null, the method populates it with key-value couple as for key the account name and for value the full name of all the group's users</param>
        /// <returns>A <CODE>List<string></CODE> containing members of the group</returns>
        public static List<string> GetADGroupUsers(string ADGroup, bool IgnoreMemberNumLimitation, ref bool ProblemEncountered, Dictionary<string, string> DisplayNames)
		{
			// The flag reflects only the search error text. Exceptions from GetGroupData are not
			// caught and reach the caller.
			ProblemEncountered = false;
            List<string> users = new List<string>();

			string errMsg = string.Empty;
			DataView usersView = GetGroupData(ADGroup, ref errMsg);
			ProblemEncountered = !string.IsNullOrEmpty(errMsg);
			int memberLimit = -1;
			// A missing, unparsable, zero or negative MAXADMEMBERS value falls back to 500.
			Int32.TryParse(CoreCommon.getAppSettings("MAXADMEMBERS"), out memberLimit);
			if (memberLimit <= 0) memberLimit = 500;
			if (IgnoreMemberNumLimitation) memberLimit = Int32.MaxValue;
			// Over the limit, the list comes back empty rather than truncated. For example, a
			// limit of 500 and 501 rows gives no users. A missing group also gives an empty list.
			if (usersView != null && usersView.Table.Rows.Count <= memberLimit)
			{
				// Rows are read from the table, not the sorted view, so the order is the order in
				// which PrepareTable added them.
				foreach (DataRow row in usersView.Table.Rows)
				{
					// Account names are lowercased and deduplicated, because different SIDs can
					// produce the same DOMAIN\sam, for example when it is empty.
					string accName = (row[COL_DOMAIN_NAME].ToString()).ToLower();
					if (!users.Contains(accName))
					{
						users.Add(accName);
					}
					// The first full name seen for an account is kept.
					if (DisplayNames != null && !DisplayNames.ContainsKey(accName))
					{
						string fullName = Common.xc2string(row[COL_FUll_NAME]);
						DisplayNames.Add(accName, fullName);
					}
				}

			}
            return users;
        }

        /// <summary>
        /// Gets a value indicating if the user present in AD belongs to an AD group by searching through all the domains
        /// linked to the current AD forest by different types of trust relationships
        /// </summary>
        /// <param name="groupName">AD group</param>
        /// <param name="name">AD user</param>
        /// <returns>A value indicating if the user present in AD belongs to an AD group</returns>
        public static bool IsUserInADGroup(string groupName, string userName)
        {
            // Empty input means not a member.
            if (string.IsNullOrEmpty(groupName) || string.IsNullOrEmpty(userName))
                return false;

            bool bFoundGroup = false;
            string[] userLogonParts;
            string wg;
            string[] groupParts = null;

            // The user name is converted by DeClaimName before it is split.
            string name = Belvovan.SPAccessCore.CoreSPCompatible.DeClaimName(userName);
            string cleanuser = "";
            string cleadomain = "";

            // The group's domain is dropped: "CORP\Sales" is checked as "Sales". A name with more
            // than one backslash is passed on whole.
            groupParts = groupName.Split("\\".ToCharArray());
            if (groupParts.Length == 2)
            {
                wg = groupParts[1];
            }
            else
            {
                wg = groupName;
            }
            userLogonParts = name.Split("\\".ToCharArray());
            // Only DOMAIN\name users are checked. A domain part of "sharepoint", in any case,
            // returns false without a lookup.
            if (userLogonParts.Length == 2)
            {
                if (userLogonParts[0].ToLower() != "sharepoint")
                {
                    cleadomain = userLogonParts[0];
                    cleanuser = userLogonParts[1];
                    // The membership decision is delegated to the support class, using the user's
                    // domain, the bare group name and the user name.
                    bFoundGroup = Belvovan.Core.Logic.ActDirGroupUserSupport.IsUserMemberOfTheGroup(cleadomain, wg, cleanuser);
                }
            }
            else
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, String.Format("GetAnyGroupsForUser - User not in two parts, missing domain?"), Traverse.TraverseTimingSwitch);
            }
            return bFoundGroup;
        }

        /// <summary>
        /// Decides whether a name denotes a group. A name that resolves to a WindowsIdentity is a
        /// user.
        /// </summary>
        public static bool IsPrincipleAGroup (string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            name = name.ToLower();
            System.Security.Principal.WindowsIdentity wi = CoreCommon.getWindowsIdentity(name);
            if (wi != null) return false;
            // Under the operations account, the answer is true only when the lowercased name
            // appears in the groups that the support class lists for the operator's domain.
            if (Belvovan.Core.Logic.ActDirGroupUserSupport.useOperationsAccount == true)
            {
                Belvovan.AdminUtils.ADCredentials ADcrd = Belvovan.AdminUtils.CPOperator.GetOperator();
                if (!string.IsNullOrEmpty(ADcrd.Domain) && Belvovan.Core.Logic.ActDirGroupUserSupport.GetADGroups(ADcrd.Domain).Contains(name)) return true;
            }
            else
            {
                // Without the operations account, any name that did not resolve to a
                // WindowsIdentity counts as a group.
                if (wi == null) return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a domain DirectoryContext, with secure credentials under the operations account
        /// and default credentials otherwise.
        /// </summary>
        private static DirectoryContext GetContext(string domainName)
		{
			if (Belvovan.Core.Logic.ActDirGroupUserSupport.useOperationsAccount == true)
			{
				return Belvovan.Core.Logic.ActDirGroupUserSupport.GetSecureDirectoryContext(domainName, DirectoryContextType.Domain);
			}
			else
			{
				return new DirectoryContext(DirectoryContextType.Domain, domainName, null, null);
			}
		}
		
		/// <summary>
		///  Gets the number of active AD users in the current AD domain
		/// </summary>
		/// <param name="bBuildUserList">Is "true" if (in addition to the number of active AD users) the list of users should be build</param>
		/// <param name="users">The list of AD users (samAccountName) in the current AD domain - Empty if "bBuildUserList" is "false"</param>
		/// <returns>Returns the number of active AD users in the current AD domain</returns>
		public static int GetCountOfADUsers(bool bBuildUserList, ref List<string> users)
		{
			// Counts the active accounts in the starting domain, leaving out krbtgt, the KDC
			// service account. When requested, it also collects their sAMAccountNames.
			int count = 0;
			List<string> usrlst = new  List<string>();
            users = new List<string>();

            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                // The starting domain is chosen by the same setting that GetActDirDomainData uses.
                Domain CurrentDomain = SNames.IsTrue("StartADSearchFromSPDomain") ? Domain.GetComputerDomain() : Belvovan.Core.Logic.ActDirGroupUserSupport.GetDomain();
                // A domain name containing whitespace gives a count of 0.
                if (!CurrentDomain.Name.Any(char.IsWhiteSpace))
                {
                    PrincipalContext adPrincipalContext = new PrincipalContext(ContextType.Domain, CurrentDomain.Name);
                    using (UserPrincipal p = new UserPrincipal(adPrincipalContext))
                    {
                        p.Enabled = true;
                        // The searcher's query filter is a blank UserPrincipal, which matches
                        // every user object. Whether an account is active is decided per result by
                        // IsActive.
                        using (var searcher = new PrincipalSearcher(new UserPrincipal(adPrincipalContext)))
                        {
                            foreach (var result in searcher.FindAll())
                            {
                                // The underlying DirectoryEntry gives direct access to raw
                                // attributes such as userAccountControl.
                                var de = result.GetUnderlyingObject() as DirectoryEntry;
                                if (de != null && IsActive(de))
                                {
                                    // Results without a sAMAccountName are skipped, and krbtgt is
                                    // excluded whatever its case.
                                    if (null != de.Properties["samAccountName"] && null != de.Properties["samAccountName"].Value &&  "krbtgt" != de.Properties["samAccountName"].Value.ToString().ToLower())
                                    {
                                        count++;
                                        if (bBuildUserList) usrlst.Add(de.Properties["samAccountName"].Value.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            });

            // users is always replaced. It stays empty when bBuildUserList is false.
            users = usrlst;
			return count;
		}

		/// <summary>
		///  "Property User Account Control" returns a null value for (NT-4.0/AD2003) users that were created by the account wrappers and are 
		/// InActive if the "LDAPPolicy" property has a bit set: BIT 1(Reference: MS-ADTS.pdf:Section 6.1.1.2.5.2.4.1 AD SCHEMA CLASS DHCPClasses ATTRIBUTES). 
        ///  UserPrincipal.LastLogon may return null which ideally would have been an right one to check
        ///  for determining active (NT 4.0/AD 2003) users (scenario - accounts wrappers)
        /// </summary>
        /// <param name="de"></param>
        /// <returns>Returns "true" if an AD user is marked "Active" at the AD, otherwise returns "false"</returns>
		private static bool IsActive(DirectoryEntry de)
		{
			// An entry with no native GUID counts as inactive.
			if (de.NativeGuid == null) return false;
            // Bit 0x2 of userAccountControl is the account-disabled flag, and the account counts
            // as active only when that bit is clear. For example, 512 & 2 = 0 gives active, while
            // 514 & 2 = 2 gives disabled. A missing attribute gives false.
            return (null != de.Properties["userAccountControl"] && null != de.Properties["userAccountControl"].Value &&  (System.Convert.ToBoolean((int)(de.Properties["userAccountControl"].Value) & 0x2) == false));
		}
    }
}
