/*
 * One taxonomy value: a label, the term Guid held as a string, an integer WssId, and a parser that
 * fills the value from label-and-Guid text.
 */
namespace Belvovan.SPObjects
{
    public interface IxcCPTaxonomyFieldValue
    {
        string Label { get; }
        string TermGuid { get; }
        object WrappedObject { get; }
        void PopulateFromLabelGuidPair(string text);
        int WssId { get; set; }
    }
}
