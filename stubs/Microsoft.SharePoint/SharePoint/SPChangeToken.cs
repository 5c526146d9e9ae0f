// Stand-in for Microsoft.SharePoint.SPChangeToken: a position in a change log: scope (web or site), the object id and the time, written as
// "1;scope;id;ticks;-1".
using System;

namespace Microsoft.SharePoint
{
    public class SPChangeToken
    {
        public SPChangeToken(SPChangeCollection.CollectionScope scope, Guid scopeId, DateTime changeTime)
        {
            Scope = scope;
            ScopeId = scopeId;
            ChangeTime = changeTime;
        }

        public SPChangeToken(string strChangeToken)
        {
            string[] parts = (strChangeToken ?? "").Split(';');
            if (parts.Length < 4)
                throw new ArgumentException("Invalid change token: " + strChangeToken);
            // Any scope digit other than 1 is read as Web here, while SharePoint also has
            // ContentDB (0) and List (3) scopes.
            Scope = parts[1] == "1" ? SPChangeCollection.CollectionScope.Site : SPChangeCollection.CollectionScope.Web;
            ScopeId = new Guid(parts[2]);
            ChangeTime = new DateTime(long.Parse(parts[3]), DateTimeKind.Utc);
        }

        public SPChangeCollection.CollectionScope Scope { get; private set; }
        public Guid ScopeId { get; private set; }
        public DateTime ChangeTime { get; private set; }

        public override string ToString()
        {
            return "1;" + (Scope == SPChangeCollection.CollectionScope.Site ? "1" : "2") + ";" + ScopeId + ";" + ChangeTime.ToUniversalTime().Ticks + ";-1";
        }
    }
}
