/*
 * Declares a taxonomy picker whose value is read and written as text.
 */
namespace Belvovan.SPObjects
{
    public interface IxcTaxonomyPicker
    {
        string Text { get; set; }        
    }
}
