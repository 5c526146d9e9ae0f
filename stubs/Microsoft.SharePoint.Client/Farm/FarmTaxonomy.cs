// Part of the client object model stand-in: managed metadata on the farm. The in-memory farm runs no managed
// metadata service, so a taxonomy session has no term stores; taxonomy column values are kept in the item in
// their text form "Label|TermGuid" (several joined by ";#").
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client.Taxonomy;

namespace Microsoft.SharePoint.Client
{
    internal static class FarmTaxonomy
    {
        public static object Session(string url)
        {
            Farm.OpenSite(url);
            return new SessionWithoutStores();
        }

        public static void SetValue(object item, object field, IList<TaxonomyFieldValue> values)
        {
            SPListItem listItem = (SPListItem)item;
            listItem[((SPField)field).InternalName] = string.Join(";#", values.Where(v => v != null).Select(v => v.ToString()));
            listItem.Update();
        }

        public static bool Validate(object item, object field, TaxonomyFieldValue value)
        {
            Guid term;
            return value == null || !string.IsNullOrEmpty(value.Label) && Guid.TryParse(value.TermGuid, out term);
        }

        private class SessionWithoutStores
        {
            public List<object> TermStores { get { return new List<object>(); } }
            public object DefaultSiteCollectionTermStore { get { return null; } }
        }
    }
}
