/*
 * Builds and exposes a client object model ChangeQuery behind the change query interface. The
 * constructor creates the query, and callers then set the flags and the start and end tokens
 * through pass-through properties. GetChangeToken makes a token from a scope, id and time, which a
 * caller can assign to ChangeTokenStart or ChangeTokenEnd. GetSharePointObject hands the same
 * query instance to code that runs it, so every setting made here is visible there.
 */
using System;
using System.Collections.Generic;
using SPObjects = Belvovan.SPObjects;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeQueryClient : CPBaseObject<Microsoft.SharePoint.Client.ChangeQuery>
        , SPObjects.IxcCPChangeQuery
    {
        private Microsoft.SharePoint.Client.ChangeQuery changeQuery;

        /// <summary>
        /// Both flags go straight to the ChangeQuery constructor, which sets the initial state of
        /// the object-type and change-type flags.
        /// </summary>
        public CPChangeQueryClient(bool AllChangeObjectTypes, bool AllChangeTypes)
        {
            changeQuery = new Microsoft.SharePoint.Client.ChangeQuery(AllChangeObjectTypes, AllChangeTypes);
        }

        #region IxcCPChangeQuery Members

        /// <summary>
        /// Each read wraps the stored token in a new CPChangeTokenClient, so two reads give
        /// different wrapper objects over the same token; an unset token reads as null.
        /// </summary>
        public SPObjects.IxcCPChangeToken ChangeTokenStart
        {
            get
            {
                if (changeQuery.ChangeTokenStart != null)
                {
                    return new CPChangeTokenClient(changeQuery.ChangeTokenStart);
                }
                return null;
            }
            set
            {
                // A null value is ignored, so an already-set start token cannot be cleared this
                // way. Any non-null value must be a CPChangeTokenClient, or the cast throws
                // InvalidCastException.
                if (value != null)
                {
                    changeQuery.ChangeTokenStart = ((CPChangeTokenClient)value).GetSharePointObject();
                }
            }
        }

        public SPObjects.IxcCPChangeToken ChangeTokenEnd
        {
            get
            {
                if (changeQuery.ChangeTokenEnd != null)
                {
                    return new CPChangeTokenClient(changeQuery.ChangeTokenEnd);
                }
                return null;
            }
            set
            {
                // Same rules as the start token: null leaves the current end token in place, and
                // other token implementations fail the cast.
                if (value != null)
                {
                    changeQuery.ChangeTokenEnd = ((CPChangeTokenClient)value).GetSharePointObject();
                }
            }
        }

        /// <summary>
        /// Builds the token text from the scope as an int, the id in default Guid format without
        /// braces, and the raw Ticks of the time, which is used as given with no local or UTC
        /// conversion. For example, a scope whose value is 2 and a time with Ticks
        /// 637000000000000000 give "1;2;&lt;id&gt;;637000000000000000;-1". The token is only
        /// returned; it does not change this query.
        /// </summary>
        public SPObjects.IxcCPChangeToken GetChangeToken(SPChangeCollection.CollectionScope scope, Guid scopeId, DateTime time)
        {
            ChangeToken token = new ChangeToken();
            token.StringValue = string.Format("1;{0};{1};{2};-1",
                (int)scope,
                scopeId,
                time.Ticks);

            return new CPChangeTokenClient(token);
        }

        /// <summary>
        /// Add and the flags below write straight through to the wrapped query, so their values
        /// take effect only when that query object is used.
        /// </summary>
        public bool Add
        {
            get
            {
                return this.changeQuery.Add;
            }
            set
            {
                this.changeQuery.Add = value;
            }
        }

        public bool RoleAssignmentAdd
        {
            get
            {
                return this.changeQuery.RoleAssignmentAdd;
            }
            set
            {
                this.changeQuery.RoleAssignmentAdd = value;
            }
        }

        public bool List
        {
            get { return this.changeQuery.List; }
            set { this.changeQuery.List = value; }
        }

        public bool Item
        {
            get { return this.changeQuery.Item; }
            set { this.changeQuery.Item = value; }
        }

        public bool Web
        {
            get { return this.changeQuery.Web; }
            set { this.changeQuery.Web = value; }
        }

        #endregion

        /// <summary>
        /// Returns the live query, not a copy.
        /// </summary>
        public override Microsoft.SharePoint.Client.ChangeQuery GetSharePointObject()
        {
            return this.changeQuery;
        }
    }
}
