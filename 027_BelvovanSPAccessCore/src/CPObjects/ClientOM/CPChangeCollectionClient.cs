/*
 * Adapts a client object model ChangeCollection to the change collection interface. Enumeration
 * tests each raw change against a fixed sequence of change types and yields the matching typed
 * wrapper, such as an item, file, list or web wrapper. The indexer always yields the untyped base
 * wrapper. Count passes straight through to the wrapped collection. Both indexer and enumeration
 * build new wrapper objects on each access rather than caching them.
 */
using System.ServiceModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Client;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeCollectionClient : IxcCPChangeCollection
    {
        private Microsoft.SharePoint.Client.ChangeCollection changeCollection = null;

        private Microsoft.SharePoint.Client.ClientContext context;

        public CPChangeCollectionClient(Microsoft.SharePoint.Client.ChangeCollection changeCollection)
        {
            this.changeCollection = changeCollection;
        }

        #region IxcCPChangeCollection Members

        /// <summary>
        /// Unlike enumeration, this always builds a plain CPChangeClient, so type-specific members
        /// such as list or item ids are not reachable through an indexed element.
        /// </summary>
        public IxcCPChange this[int iIndex]
        {
            get
            {
                Change ch = this.changeCollection[iIndex];
                // A null entry in the wrapped collection comes back as null rather than as a
                // wrapper around null.
                if (ch != null)
                {
                    return new CPChangeClient(ch);
                }
                return null;
            }
        }

        #endregion

        #region IEnumerable<IxcCPChange> Members

        /// <summary>
        /// A lazy iterator: the wrapped collection is read only as the caller moves through it. A
        /// change that matches none of the tested types is skipped without being yielded, so the
        /// number of elements enumerated can be lower than Count.
        /// </summary>
        IEnumerator<IxcCPChange> IEnumerable<IxcCPChange>.GetEnumerator()
        {
            foreach (Microsoft.SharePoint.Client.Change ch in this.changeCollection)
            {
                {
                    // Each type test sits in its own braces so that short names such as cf and cl
                    // can be declared again in later blocks. The first matching test yields and
                    // continues, so later tests are never tried for that change.
                    Microsoft.SharePoint.Client.ChangeItem ci = ch as Microsoft.SharePoint.Client.ChangeItem;
                    if (ci != null)
                    {
                        yield return new CPChangeItemClient(ci);
                        continue;
                    }
                }
                {
                    Microsoft.SharePoint.Client.ChangeAlert ca = ch as Microsoft.SharePoint.Client.ChangeAlert;
                    if (ca != null)
                    {
                        yield return new CPChangeAlertClient(ca);
                        continue;
                    }
                }
                {
                    Microsoft.SharePoint.Client.ChangeFile cf = ch as Microsoft.SharePoint.Client.ChangeFile;
                    if (cf != null)
                    {
                        yield return new CPChangeFileClient(cf);
                        continue;
                    }

                }
                {
                    Microsoft.SharePoint.Client.ChangeContentType cct = ch as Microsoft.SharePoint.Client.ChangeContentType;
                    if (cct != null)
                    {
                        yield return new CPChangeContentTypeClient(cct);
                        continue;
                    }

                }
                {
                    Microsoft.SharePoint.Client.ChangeField cf = ch as Microsoft.SharePoint.Client.ChangeField;
                    if (cf != null)
                    {
                        yield return new CPChangeFieldClient(cf);
                        continue;
                    }
                }
                {
                    Microsoft.SharePoint.Client.ChangeList cl = ch as Microsoft.SharePoint.Client.ChangeList;
                    if (cl != null)
                    {
                        yield return new CPChangeListClient(cl);
                        continue;
                    }
                }
                {
                    Microsoft.SharePoint.Client.ChangeGroup cg = ch as Microsoft.SharePoint.Client.ChangeGroup;
                    if (cg != null)
                    {
                        yield return new CPChangeGroupClient(cg);
                        continue;
                    }
                }
                {
                    Microsoft.SharePoint.Client.ChangeUser cu = ch as Microsoft.SharePoint.Client.ChangeUser;
                    if (cu != null)
                    {
                        yield return new CPChangeUserClient(cu);
                        continue;
                    }
                }
                {
                    Microsoft.SharePoint.Client.ChangeFolder cl = ch as Microsoft.SharePoint.Client.ChangeFolder;
                    if (cl != null)
                    {
                        yield return new CPChangeFolderClient(cl);
                        continue;
                    }
                }
                {
                    Microsoft.SharePoint.Client.ChangeWeb cw = ch as Microsoft.SharePoint.Client.ChangeWeb;
                    if (cw != null)
                    {
                        yield return new CPChangeWebClient(cw);
                        continue;
                    }
                }
                {
                    Microsoft.SharePoint.Client.ChangeSite cs = ch as Microsoft.SharePoint.Client.ChangeSite;
                    if (cs != null)
                    {
                        yield return new CPChangeSiteClient(cs);
                        continue;
                    }
                }

                {
                    Microsoft.SharePoint.Client.ChangeView cv = ch as Microsoft.SharePoint.Client.ChangeView;
                    if (cv != null)
                    {
                        yield return new CPChangeViewClient(cv);
                        continue;
                    }
                }
            }
        }
        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator goes through the typed iterator, so both ways of enumerating
        /// give the same wrappers in the same order.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<IxcCPChange>)this).GetEnumerator();
        }

        #endregion


        #region IxcCPChangeCollection Members


        /// <summary>
        /// Hard-coded false for this client-side collection.
        /// </summary>
        public bool CanAccessDB
        {
            get { return false; }
        }

        #endregion

        #region IxcCPChangeCollection Members


        /// <summary>
        /// This is the raw number of changes, including any the enumerator skips because they match
        /// no tested type.
        /// </summary>
        public int Count
        {
            get { return this.changeCollection.Count; }
        }

        #endregion
    }
}
