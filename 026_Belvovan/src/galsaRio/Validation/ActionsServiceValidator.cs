/*
 * Base validation for actions aimed at a SharePoint hierarchy level and URL; derived validators
 * override Validate and reuse the scope, URL and user checks defined here. Validate runs
 * ValidateScope first and ValidateUrl only if it passed. Each check reports failure by returning
 * false after storing a message in ErrorMessage, and Validate turns any failure into an
 * ArgumentException, so callers see true or an exception. ValidateUrl compares levels with > and
 * so depends on the declared order of the SPHierarchyLevel enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.SharePoint.Administration;
using Belvovan.CommonCore;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using galsaRio.Logic;
using System.IO;

namespace galsaRio.Validation
{
	public class ActionsServiceValidator
	{
		public galsaRio.Logic.SPHierarchyLevel SPHierarchyLevel { get; set; }
		/// <summary>
		/// Holds the message of the check that failed; several derived validators prepend to it
		/// rather than replace it.
		/// </summary>
		public string ErrorMessage { get; set; }
		protected string Url { get; set; }
		private string SPHierarchyLevelError
		{
			get
			{
				return string.Format("ERROR: Type can only have the following values: {0}, {1}, {2}, {3}, {4}, {5}.",
					galsaRio.Logic.SPHierarchyLevel.FARM,
					galsaRio.Logic.SPHierarchyLevel.WAP,
					galsaRio.Logic.SPHierarchyLevel.SITE,
					galsaRio.Logic.SPHierarchyLevel.WEB,
					galsaRio.Logic.SPHierarchyLevel.Item,
					galsaRio.Logic.SPHierarchyLevel.LIST);
			}
		}

        public ActionsServiceValidator(galsaRio.Logic.SPHierarchyLevel type, string url)
        {
            SPHierarchyLevel = type;
			Url = url;
        }

        /// <summary>
        /// A false result is never returned, because failure throws instead; the URL is checked
        /// only after the scope has passed.
        /// </summary>
        public virtual bool Validate()
        {
			bool validated = true;

			validated = ValidateScope();

			if (validated)
				validated = ValidateUrl();

			if (!validated)
			{
				throw new System.ArgumentException(ErrorMessage);
			}
            return validated;
        }

		/// <summary>
		/// Rejects only the Global level and leaves ErrorMessage untouched.
		/// </summary>
		internal bool ValidateScope()
		{
			bool validated = true;
			if (SPHierarchyLevel == galsaRio.Logic.SPHierarchyLevel.Global)
			{
				validated = false;
			}

			return validated;
		}

        /// <summary>
        /// Walks down from web application to site collection, web and list as far as the level
        /// requires, and stops at the first failing step; levels not above Global skip every lookup
        /// and pass.
        /// </summary>
        protected bool ValidateUrl()
        {
            bool validated = true;
            try
            {
                if (SPHierarchyLevel > galsaRio.Logic.SPHierarchyLevel.Global)
                {
                    if (SPWebApplication.Lookup(new Uri(Url)) != null)
                    {
                        if (SPHierarchyLevel > galsaRio.Logic.SPHierarchyLevel.WAP)
                        {
                            // The SPSite is disposed at the end of this block, along with any web
                            // opened inside it.
                            using (SPSite site = new SPSite(Url))
                            {
								//We need to get the url relative to the site collection that we're currently looking for
								if (SPHierarchyLevel > galsaRio.Logic.SPHierarchyLevel.SITE)
								{
									try
									{
										string newRelativeUrl = "";
										if (Url.Length > site.Url.Length+1)
										{
											newRelativeUrl = Url.Substring(site.Url.Length + 1);
											// The last argument asks for an exact URL match only
											// at the WEB level, so at deeper levels the URL may
											// point below the web.
											using (SPWeb web = site.OpenWeb(newRelativeUrl, SPHierarchyLevel == galsaRio.Logic.SPHierarchyLevel.WEB))
											{
												// It is a valid SPweb.
												string temp = web.Url;
												if (SPHierarchyLevel > galsaRio.Logic.SPHierarchyLevel.WEB)
												{
													// Only levels beyond WEB must also resolve to a list
													// at the full URL.
													if (web.GetList(Url) == null)
													{
														validated = HandleBadUrl(SPHierarchyLevel, Url);
													}
												}
											}
										}
										else if (Url.ToLower() != site.Url.ToLower() && Url.ToLower() != site.Url.ToLower() + "/" || SPHierarchyLevel != galsaRio.Logic.SPHierarchyLevel.WEB)
										{
											// Because && binds tighter than ||, a URL no longer
											// than the site's passes only when it equals the site
											// URL, with or without a trailing slash and ignoring
											// case, and the level is WEB.
											validated = HandleBadUrl(SPHierarchyLevel, Url);
										}
									}
									catch (Exception)
									{
										// Any failure while opening the web or finding the list
										// counts as a bad URL rather than propagating.
										validated = HandleBadUrl(SPHierarchyLevel, Url);
									}
								}
                            }
                        }
                    }
                    else
                    {
                        validated = HandleBadUrl(SPHierarchyLevel, Url);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // Only these two exception types are mapped to a bad URL at this level; any other
                // exception propagates to the caller.
                validated = HandleBadUrl(SPHierarchyLevel, Url);
            }
            catch (UriFormatException)
            {
                validated = HandleBadUrl(SPHierarchyLevel, Url);
            }

            return validated;
        }

		/// <summary>
		/// Stops at the first invalid login and names it in ErrorMessage; an empty list passes, and
		/// a null list throws when enumerated.
		/// </summary>
		protected bool ValidateUsers(IList<string> users)
		{
			bool validated = true;
			foreach (string user in users)
			{
                if (!SPUtility.IsLoginValid(new SPGlobalAdmin(), user))
				{
					validated = false;
					ErrorMessage = string.Format("The user with login name '{0}' does not exist in this farm", user);
					break;
				}
			}
			return validated;
		}

        private bool HandleBadUrl(galsaRio.Logic.SPHierarchyLevel level, string url)
        {
            ErrorMessage = string.Format("There is no {0} located at your input url: '{1}'", level, url);
            return false;
        }
    }
}
