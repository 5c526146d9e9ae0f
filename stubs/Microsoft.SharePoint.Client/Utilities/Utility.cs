// Stands in for Microsoft.SharePoint.Client.Utilities.Utility of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Utilities
{
    public class Utility
    {
        /// <summary>
        /// The sources and usersContainer arguments are ignored in this stub; in the SharePoint
        /// client library, sources limits which principal sources the search covers.
        /// </summary>
        public static ClientResult<PrincipalInfo> ResolvePrincipal(ClientRuntimeContext context, Web web, string input, PrincipalType scopes, PrincipalSource sources, UserCollection usersContainer, bool inputIsEmailOnly)
        {
            ClientResult<PrincipalInfo> result = new ClientResult<PrincipalInfo>();
            context.Queue(() => result.Value = FarmPrincipals.Resolve(web.Server, input, scopes, inputIsEmailOnly));
            return result;
        }
        public static ClientResult<string> FormatDateTime(ClientRuntimeContext context, Web web, DateTime datetime, DateTimeFormat format)
        {
            ClientResult<string> result = new ClientResult<string>();
            context.Queue(() => result.Value = FarmPrincipals.FormatDateTime(web.Server, datetime, format));
            return result;
        }
    }
}
