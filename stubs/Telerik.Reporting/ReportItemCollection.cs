// Stand-in for Telerik.Reporting.ReportItemCollection (Telerik Reporting): the child items of a report item.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Reporting
{
    public class ReportItemCollection : Collection<ReportItemBase>
    {
        private readonly ReportItemBase owner;

        internal ReportItemCollection(ReportItemBase owner)
        {
            this.owner = owner;
        }

        /// <summary>The items of the given type (and its subtypes), searching the whole subtree when recursive.</summary>
        public ReportItemBase[] Find(Type itemType, bool recursive)
        {
            return All(recursive).Where(i => itemType.IsInstanceOfType(i)).ToArray();
        }

        public ReportItemBase[] Find(string name, bool recursive)
        {
            return All(recursive).Where(i => i.Name == name).ToArray();
        }

        private IEnumerable<ReportItemBase> All(bool recursive)
        {
            foreach (ReportItemBase item in this)
            {
                yield return item;
                if (recursive)
                {
                    foreach (ReportItemBase child in item.Items.All(true)) yield return child;
                }
            }
        }

        protected override void InsertItem(int index, ReportItemBase item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }
}
