/*
 * Adapts SharePoint client object model objects to the Belvovan.SPObjects interfaces, so callers
 * can handle web templates and list item attachments through one set of types.
 * CPWebTemplateCollectionClient loads its collection with a server round trip as soon as it is
 * built. It then hands out a fresh CPWebTemplateClient for each index access or enumeration step,
 * and each wrapper forwards property reads to its template. CPAttachmentCollectionClient issues no
 * query of its own, so its attachment collection must already be loaded before Count, the indexer
 * or enumeration is used.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Utilities;
using Microsoft.Online.SharePoint.TenantManagement;
using Taxonomy = Microsoft.SharePoint.Client.Taxonomy;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// Wraps one client-side WebTemplate; the attribute demands FullTrust from callers of this
    /// class.
    /// </summary>
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class CPWebTemplateClient : Belvovan.SPObjects.IxcCPWebTemplate
    {
        private WebTemplate webtemplate;
        public CPWebTemplateClient(WebTemplate wt)
        {
            webtemplate = wt;
        }

        public int Id
        { get { return webtemplate.Id; } }

        public UInt32 Lcid 
        { get { return webtemplate.Lcid; } }

        public string Name 
        { get { return webtemplate.Name; } }

        public string Title
        { get { return webtemplate.Title; } }

        public bool IsHidden 
        { get { return webtemplate.IsHidden; } }
        
        public bool IsRootWebOnly
        { get { return webtemplate.IsRootWebOnly; } }
        
        public bool IsSubWebOnly
        { get { return webtemplate.IsSubWebOnly; } }
        
        
        /// <summary>
        /// A fixed value that is not read from the template, so every wrapped template reports
        /// false.
        /// </summary>
        public bool IsCustomTemplate
        { get { return false; } }
        
        public string DisplayCategory
        { get { return webtemplate.DisplayCategory; } }
        
        /// <summary>
        /// Reported as 15 for every template, whatever the server holds.
        /// </summary>
        public int CompatibilityLevel
        { get { return 15; } }

        
    }
    public class CPWebTemplateCollectionClient : Belvovan.SPObjects.IxcCPWebTemplateCollection, System.Collections.Generic.IEnumerable<Belvovan.SPObjects.IxcCPWebTemplate>, System.Collections.IEnumerable
    {
        private WebTemplateCollection webtempcollection;
        private ClientContext context;

        /// <summary>
        /// Blocks on ExecuteQuery, so each construction costs one server round trip and throws if
        /// that request fails; Count, the indexer and Exists rely on this load. The cast also
        /// requires the collection's context to be a ClientContext.
        /// </summary>
        public CPWebTemplateCollectionClient(WebTemplateCollection templates)
        {
            webtempcollection = templates;
            context = (ClientContext)templates.Context;
            context.Load(templates);
            context.ExecuteQuery();
        }
        public Belvovan.SPObjects.IxcCPWebTemplate this[int iIndex]
        {
            // Builds a new wrapper on each access, so two reads of the same index give distinct
            // objects over the same template.
            get { return new CPWebTemplateClient(webtempcollection[iIndex]); }
        }

        public int Count
        {
            get { return webtempcollection.Count; }
        }

        /// <summary>
        /// Scans linearly with a case-sensitive ordinal comparison, so "STS#0" does not match
        /// "sts#0"; an empty collection returns false.
        /// </summary>
        public bool Exists(string name)
        {
            foreach (WebTemplate wt in webtempcollection)
            {
                if (wt.Name == name) return true;
            }
            return false;
        }

        #region IEnumerable<Belvovan.SPObjects.IxcCPWebTemplate> Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.Generic.IEnumerable<Belvovan.SPObjects.IxcCPWebTemplate>)this).GetEnumerator();
        }

        public System.Collections.Generic.IEnumerator<Belvovan.SPObjects.IxcCPWebTemplate> GetEnumerator()
        {
            foreach(WebTemplate wt in webtempcollection)
            {
                yield return new CPWebTemplateClient(wt);
            }   
        }

        #endregion
    }
    public class CPAttachmentCollectionClient : Belvovan.SPObjects.IxcCPAttachmentCollection, System.Collections.Generic.IEnumerable<string>, System.Collections.IEnumerable
    {
        Microsoft.SharePoint.Client.AttachmentCollection attachmentCollection;

        public CPAttachmentCollectionClient(AttachmentCollection attachmentCollection)
        {
            this.attachmentCollection = attachmentCollection;
        }

        public string this[int iIndex]
        {
            get { return attachmentCollection[iIndex].FileName; }
        }

        public int Count
        {
            get { return attachmentCollection.Count; }
        }

        /// <summary>
        /// Gives the server-relative URL of the first attachment only, or an empty string when the
        /// item has no attachments.
        /// </summary>
        public string UrlPrefix
        {
            get 
            {
                if (attachmentCollection.Count > 0)
                    return attachmentCollection[0].ServerRelativeUrl;
                else
                    return string.Empty;
            }
        }

        #region IEnumerable<string> Members

        /// <summary>
        /// A foreach over this class binds directly to this non-generic method, so the elements it
        /// yields are typed as object; typed string enumeration goes through the
        /// IEnumerable&lt;string&gt; implementation below.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return ((System.Collections.Generic.IEnumerable<string>)this).GetEnumerator();
        }

        /// <summary>
        /// Yields only file names, lazily, in the order of the loaded collection.
        /// </summary>
        System.Collections.Generic.IEnumerator<string> System.Collections.Generic.IEnumerable<string>.GetEnumerator()
        {
            foreach (Attachment a in attachmentCollection)
                yield return a.FileName;
        }

        #endregion
    }

}
