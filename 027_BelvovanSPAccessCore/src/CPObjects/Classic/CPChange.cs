/*
 * Wraps server-side SharePoint change-log objects in the program's own interface types. CPChange
 * holds an SPChange and exposes its common fields. Each subclass keeps a second, typed reference
 * to the same object so it can surface the ids specific to its kind of change. CPChangeCollection
 * turns an SPChangeCollection into these wrappers, choosing the subclass from the runtime type of
 * each change. CPChangeQuery and CPChangeToken build the query and token objects that select which
 * changes are read, and GetSharePointObject hands each wrapped SharePoint object back out.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.CPObjects.Classic
{
    public class CPChange: CPBaseObject<SPChange>, IxcCPChange
    {
        /// <summary>
        /// The wrapped change. Every property below reads from it on each access instead of caching
        /// values.
        /// </summary>
        private SPChange change;

        public CPChange(SPChange ch)
        {
            change = ch;
        }

        #region IxcChange Members

        /// <summary>
        /// Returned as object, so the SPChangeType enum value is boxed and must be unboxed to
        /// SPChangeType before comparing it with specific change types.
        /// </summary>
        public object ChangeType
        {
            get { return change.ChangeType; }
        }

        public Guid SiteId
        {
            get { return change.SiteId; }
        }

        public DateTime Time
        {
            get { return change.Time; }
        }

        #endregion

        #region IxcCPItem Members

        /// <summary>
        /// Returns the same SPChange reference given to the constructor.
        /// </summary>
        public override SPChange GetSharePointObject()
        {
            return change;
        }
  

        #endregion

        #region IxcLocateable Members


        /// <summary>
        /// Returns a resource string naming the kind of change, not data taken from the change.
        /// Each subclass overrides it with its own resource entry, so the text identifies the
        /// wrapper type.
        /// </summary>
        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.Change;
        }
        #endregion

        #region IxcChange Members


        /// <summary>
        /// The four Recovered properties are plain auto-properties with no link to the wrapped
        /// SPChange. They start as null and hold only what a caller assigns.
        /// </summary>
        public string RecoveredId
        {
            get;
            set;            
        }

        public string RecoveredWebId
        {
            get;
            set;            
        }

        public string RecoveredModifiedBy
        {
            get;
            set;            
        }

        public string RecoveredUrl
        {
            get;
            set;            
        }


        #endregion
    }

    /// <summary>
    /// Adds the alert id. The constructor passes the same object to the base, so changeAlert and
    /// the base field refer to one SPChangeAlert, and the typed copy lets Id be read without a
    /// cast.
    /// </summary>
    public class CPChangeAlert : CPChange, IxcCPChangeAlert
    {
        SPChangeAlert changeAlert;
        public CPChangeAlert(SPChangeAlert ch)
            : base(ch)
        {
            changeAlert = ch;
        }

        #region IxcChangeAlert Members

        public Guid Id
        {
            get { return changeAlert.Id; }
        }

        #endregion

        #region IxcCPItem Members
        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.ChangeAlert;
        }
        #endregion
    }

    /// <summary>
    /// Adapts an SPChangeCollection without copying it. Count and the indexer go straight to the
    /// wrapped collection, and enumeration creates wrappers one at a time as the caller advances.
    /// </summary>
    public class CPChangeCollection : IxcCPChangeCollection
    {
        SPChangeCollection changeCollection;
        
        public CPChangeCollection(SPChangeCollection spChangeCollection)
        {
            changeCollection = spChangeCollection;
        }
           #region IxcCPChangeCollection Members

        /// <summary>
        /// Unlike enumeration, this indexer always wraps in the base CPChange whatever the runtime
        /// type, so type-specific members such as an item's ListId aren't reachable through its
        /// result. A null entry gives null instead of a wrapper.
        /// </summary>
        public IxcCPChange this[int iIndex]
        {
            get
            {
                
                SPChange change = changeCollection[iIndex];
                if (change != null)
                {
                    return new CPChange(change);
                }

                return null;
            }
        }
            #endregion

            #region IxcCollection Members

        public int Count
        {
            get { return changeCollection.Count; }
        }

        #endregion
        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator delegates to the explicit generic one, so both paths produce
        /// the same typed wrappers.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.Generic.IEnumerable<IxcCPChange>)this).GetEnumerator();
        }

        #endregion

        #region IEnumerable<IxcCPChange> Members

        /// <summary>
        /// Iterator: nothing runs until the caller's first MoveNext, and each new enumeration walks
        /// changeCollection again. Every change is tested against each wrapper type in turn, and
        /// each test that succeeds yields its own wrapper. A change that matches none of the tests
        /// is skipped, so the number of wrappers yielded need not equal Count.
        /// </summary>
        IEnumerator<IxcCPChange> IEnumerable<IxcCPChange>.GetEnumerator()
        {

            foreach (SPChange change in changeCollection)
            {
                // The checks are separate as-casts rather than an else-if chain, so every later
                // check still runs after a match.
                SPChangeItem items = change as SPChangeItem;
                
                if (items != null)
                {
                yield return new CPChangeItem(items);
                }


                SPChangeAlert alert = change as SPChangeAlert;

                if (alert != null)
                {
                    yield return new CPChangeAlert(alert);
                }

                
                SPChangeFile file= change as SPChangeFile;

                if (file != null)
                {
                    yield return new CPChangeFile(file);
                }

                SPChangeContentType contentType= change as SPChangeContentType;

                if (contentType != null)
                {
                    yield return new CPChangeContentType(contentType);
                }

                SPChangeField field= change as SPChangeField;

                if (field != null)
                {
                    yield return new CPChangeField(field);
                }

                SPChangeList list = change as SPChangeList;

                if (list != null)
                {
                    yield return new CPChangeList(list);
                }

                SPChangeGroup group= change as SPChangeGroup;

                if (group != null)
                {
                    yield return new CPChangeGroup(group);
                }

                SPChangeUser user = change as SPChangeUser;

                if (user != null)
                {
                    yield return new CPChangeUser(user);
                }

                SPChangeFolder folder = change as SPChangeFolder;

                if (folder != null)
                {
                    yield return new CPChangeFolder(folder);
                }

                SPChangeWeb web = change as SPChangeWeb;

                if (web != null)
                {
                    yield return new CPChangeWeb(web);
                }

                SPChangeSite site = change as SPChangeSite;

                if (site != null)
                {
                    yield return new CPChangeSite(site);
                }

                SPChangeView view = change as SPChangeView;

                if (view != null)
                {
                    yield return new CPChangeView(view);
                }
            }
        }

        #endregion

        #region IxcCPChangeCollection Members


        /// <summary>
        /// Constant true; no check is made.
        /// </summary>
        public bool CanAccessDB
        {
            get { return true;}
        }

        #endregion
    }

    /// <summary>
    /// ContentTypeId returns SPChangeContentType.Id as object, so the SPContentTypeId value is
    /// boxed.
    /// </summary>
    public class CPChangeContentType:CPChange, IxcCPChangeContentType
    {
        SPChangeContentType changeContentType;

        public CPChangeContentType(SPChangeContentType ch):base(ch)
        {
            changeContentType = ch;
        }
        #region IxcChangeContentType Members

        public object ContentTypeId
        {
            get { return changeContentType.Id; }
        }

        #endregion

        #region IxcCPItem Members


        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.ChangeContentType;
        }

        #endregion
    }

    /// <summary>
    /// Exposes the changed field's Guid. Like the other subclasses, it passes the change to the
    /// base constructor and keeps a typed reference for its own property.
    /// </summary>
    public class CPChangeField:CPChange, IxcCPChangeField
    {
        SPChangeField changeField;

        public CPChangeField(SPChangeField ch):base(ch)
        {
            changeField = ch;
        }

        #region IxcChangeField Members

        public Guid Id
        {
            get { return changeField.Id; }
        }

        #endregion
        #region IxcCPItem Members


        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.ChangeField;
        }
        #endregion
    }

    /// <summary>
    /// Exposes the UniqueId of the changed file, read from the typed reference on each access.
    /// </summary>
    public class CPChangeFile:CPChange, IxcCPChangeFile
    {
        SPChangeFile changeFile;

        public CPChangeFile(SPChangeFile ch):base(ch)
        {
            changeFile = ch;
        }

        #region IxcChangeFile Members

        public Guid UniqueId
        {
            get { return changeFile.UniqueId; }
        }

        #endregion
        #region IxcCPItem Members


        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.ChangeFile;
        }
        #endregion
    }

    /// <summary>
    /// Same shape as CPChangeFile, but for folders: UniqueId comes from the SPChangeFolder.
    /// </summary>
    public class CPChangeFolder:CPChange, IxcCPChangeFolder
    {
        SPChangeFolder changeFolder;
        public CPChangeFolder(SPChangeFolder ch):base(ch)
        {
            changeFolder = ch;
        }

        #region IxcChangeFolder Members

        public Guid UniqueId
        {
            get { return changeFolder.UniqueId; }
        }

        #endregion
        #region IxcCPItem Members


        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.ChangeFolder;
        }
        #endregion
    }

    /// <summary>
    /// Id and UserId are both integers read straight from SPChangeGroup on each access.
    /// </summary>
    public class CPChangeGroup:CPChange, IxcCPChangeGroup
    {
        SPChangeGroup changeGroup;

        public CPChangeGroup(SPChangeGroup ch):base(ch)
        {
            changeGroup = ch;
        }

        #region IxcChangeGroup Members

        public int Id
        {
            get { return changeGroup.Id; }
        }

        public int UserId
        {
            get { return changeGroup.UserId; }
        }

        #endregion
        #region IxcCPItem Members


        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.ChangeGroup;
        }
        #endregion
    }

    /// <summary>
    /// Id is the item's id within its list and ListId identifies that list, so both are needed to
    /// locate the item.
    /// </summary>
    public class CPChangeItem:CPChange, IxcCPChangeItem
    {
        SPChangeItem changeItem;

        public CPChangeItem(SPChangeItem ch):base(ch)
        {
            changeItem = ch;
        }
        #region IxcChangeItem Members

        public int Id
        {
            get { return changeItem.Id; }
        }

        public Guid ListId
        {
            get { return changeItem.ListId; }
        }

        #endregion

        #region IxcCPItem Members

        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.ChangeItem;
        }

        #endregion
    }

    /// <summary>
    /// Exposes the Guid of the changed list.
    /// </summary>
    public class CPChangeList:CPChange, IxcCPChangeList
    {
        SPChangeList changeList;

        public CPChangeList(SPChangeList ch):base(ch)
        {
            changeList = ch;
        }

        #region IxcChangeList Members

        public Guid Id
        {
            get { return changeList.Id; }
        }

        #endregion
        #region IxcCPItem Members


        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.ChangeList;
        }
        #endregion
    }

    /// <summary>
    /// Owns an SPChangeQuery created in its constructor. The boolean properties read and write that
    /// query's filter flags directly, and the token properties convert between CPChangeToken
    /// wrappers and SPChangeToken.
    /// </summary>
    public class CPChangeQuery : CPBaseObject<SPChangeQuery>, IxcCPChangeQuery
    {
        SPChangeQuery changeQuery;
        /// <summary>
        /// Both flags go straight to the SPChangeQuery constructor, which sets every object-type
        /// filter to the first and every change-type filter to the second. Individual flags below
        /// can then be switched one by one.
        /// </summary>
        public CPChangeQuery(bool AllChangeObjectTypes, bool AllChangeTypes)
        {
            changeQuery = new SPChangeQuery(AllChangeObjectTypes, AllChangeTypes);
        }

        #region IxcChangeQuery Members

        /// <summary>
        /// Builds a new wrapper on each read, so two reads give distinct objects around the same
        /// SPChangeToken. Returns null when no start token is set.
        /// </summary>
        public IxcCPChangeToken ChangeTokenStart
        {
            get
            {
                if (changeQuery.ChangeTokenStart != null)
                    return new CPChangeToken(changeQuery.ChangeTokenStart);

                return null;
            }
            set
            {
                // A null value is ignored, so this setter can't clear a start token once it is
                // set. Any non-null value must be a CPChangeToken, or the cast throws
                // InvalidCastException.
                if (value != null)
                    changeQuery.ChangeTokenStart = ((CPChangeToken)value).GetSharePointObject();
            }
        }

        public IxcCPChangeToken ChangeTokenEnd
        {
            // Unlike ChangeTokenStart, this getter always returns a wrapper, which holds null when
            // no end token is set.
            get { return new CPChangeToken(changeQuery.ChangeTokenEnd); }
            set
            {
                if (value != null)
                    changeQuery.ChangeTokenEnd = ((CPChangeToken)value).GetSharePointObject();
            }
        }


        /// <summary>
        /// Creates a standalone token for the given scope, scope id and time. The token isn't tied
        /// to this query until it is assigned to ChangeTokenStart or ChangeTokenEnd.
        /// </summary>
        public IxcCPChangeToken GetChangeToken(SPChangeCollection.CollectionScope scope, Guid scopeId, DateTime time)
        {
            SPChangeToken changeToken = new SPChangeToken(scope, scopeId, time);

            return new CPChangeToken(changeToken);
        }

        /// <summary>
        /// Add, RoleAssignmentAdd, List, Item and Web pass straight through to the SPChangeQuery
        /// flags of the same name. The first two filter by change type and the other three by
        /// object type.
        /// </summary>
        public bool Add
        {
            get
            {
                return changeQuery.Add;
            }
            set
            {
                changeQuery.Add = value;
            }
        }

        public bool RoleAssignmentAdd
        {
            get
            {
                return changeQuery.RoleAssignmentAdd;
            }
            set
            {
                changeQuery.RoleAssignmentAdd = value;
            }
        }

        public bool List
        {
            get
            {
                return changeQuery.List;
            }
            set
            {
                changeQuery.List = value;
            }
        }

        public bool Item
        {
            get
            {
                return changeQuery.Item;
            }
            set
            {
                changeQuery.Item = value;
            }
        }

        public bool Web
        {
            get
            {
                return changeQuery.Web;
            }
            set
            {
                changeQuery.Web = value;
            }
        }

        #endregion

        #region IxcCPItem Members

        /// <summary>
        /// Returns the owned query itself, so flag and token changes made through this wrapper are
        /// already present on it.
        /// </summary>
        public override SPChangeQuery GetSharePointObject()
        {
            return changeQuery;
        }

        #endregion
    }

    /// <summary>
    /// Adds no site-specific members; only ToString differs from CPChange.
    /// </summary>
    public class CPChangeSite:CPChange, IxcCPChangeSite
    {
        SPChangeSite changeSite;

        public CPChangeSite(SPChangeSite ch):base(ch)
        {
            changeSite = ch;
        }
        #region IxcCPItem Members


        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.ChangeSite;
        }
        #endregion
    }

    /// <summary>
    /// Holds an SPChangeToken that may be null. The string constructor leaves it null for a null or
    /// empty string, and the other constructor stores whatever it is given.
    /// </summary>
    class CPChangeToken : CPBaseObject<SPChangeToken>, IxcCPChangeToken
    {
        SPChangeToken changeToken;

        public CPChangeToken(string TokenStringValue)
        {
            if (!string.IsNullOrEmpty(TokenStringValue))
                changeToken = new SPChangeToken(TokenStringValue);
        }

        public CPChangeToken(SPChangeToken Token)
        {
            changeToken = Token;
        }

        #region IxcCPItem Members

        public override SPChangeToken GetSharePointObject()
        {
            return changeToken;
        }

        #endregion

        #region IxcCPChangeToken Members

        /// <summary>
        /// Reading serializes the token with ToString. Writing parses the string into a new
        /// SPChangeToken, replacing the previous token, so a string from the getter can later
        /// restore the same token.
        /// </summary>
        public string StringValue
        {
            get
            {
                return changeToken.ToString();
            }
            set
            {

                changeToken = new SPChangeToken(value);
            }
        }

        #endregion
    }

    /// <summary>
    /// Id is the user's integer id, and IsSiteAdminChange reports whether the change concerned site
    /// administrator status.
    /// </summary>
    public class CPChangeUser:CPChange, IxcCPChangeUser
    {
        SPChangeUser user;

        public CPChangeUser(SPChangeUser auser):base(auser)
        {
            user = auser;
        }
        #region IxcChangeUser Members

        public int Id
        {
            get { return user.Id; }
        }

        public bool IsSiteAdminChange
        {
            get { return user.IsSiteAdminChange; }
        }

        #endregion
        #region IxcCPItem Members


        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.ChangeUser;
        }
        #endregion
    }

    /// <summary>
    /// A view is identified by its own Id together with the ListId of the list that holds it.
    /// </summary>
    public class CPChangeView:CPChange, IxcCPChangeView
    {
        SPChangeView changeView;

        public CPChangeView(SPChangeView ch):base(ch)
        {
            changeView = ch;
        }

        #region IxcChangeView Members

        public Guid ListId
        {
            get { return changeView.ListId; }
        }

        public Guid Id
        {
            get { return changeView.Id; }
        }

        #endregion
        #region IxcCPItem Members


        public override string ToString()
        {
            return Belvovan.CommonCore.xcAdminResources.ChangeView;
        }
        #endregion
    }
}
