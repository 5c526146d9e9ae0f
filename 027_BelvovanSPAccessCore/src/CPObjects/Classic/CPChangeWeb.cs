/*
 * Wraps a server web change entry: the base class takes it as a general change, the field keeps
 * the web-typed reference, and ToString returns one fixed resource text.
 */
using System;
using Microsoft.SharePoint;

using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.CPObjects.Classic
{
    /// <summary>
    /// A change-log entry of a web.
    /// </summary>
    public class CPChangeWeb : CPChange, IxcCPChangeWeb
    {
        SPChangeWeb changeWeb;

        public CPChangeWeb(SPChangeWeb ch) : base(ch)
        {
            changeWeb = ch;
        }

        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.ChangeWeb;
        }
    }
}
