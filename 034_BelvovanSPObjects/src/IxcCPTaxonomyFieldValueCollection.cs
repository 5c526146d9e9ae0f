/*
 * Countable, indexable sequence of taxonomy values, built one value at a time or parsed from text.
 * WrappedObject and GetTaxonomyFieldValueCollection return the underlying collection untyped.
 */
using System.Collections.Generic;

namespace Belvovan.SPObjects
{
    public interface IxcCPTaxonomyFieldValueCollection : IEnumerable<IxcCPTaxonomyFieldValue>
    {
        int Count { get; }
        object WrappedObject { get; }
        IxcCPTaxonomyFieldValue this[int iIndex] { get; }
        void AddTaxonomyFieldValue(IxcCPTaxonomyFieldValue ixcCPTaxonomyFieldValue);
        /// <summary>
        /// Takes one string holding several label-and-Guid pairs, the plural form of
        /// IxcCPTaxonomyFieldValue.PopulateFromLabelGuidPair.
        /// </summary>
        void PopulateFromLabelGuidPairs(string termText);
        object GetTaxonomyFieldValueCollection();
    }
}
