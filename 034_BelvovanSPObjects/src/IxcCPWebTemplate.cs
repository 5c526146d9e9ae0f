/*
 * Declares a read-only web template description and an indexable, enumerable collection of them,
 * which is the type GetAvailableWebTemplates on IxcCPWeb returns.
 */
namespace Belvovan.SPObjects
{
    public interface IxcCPWebTemplateCollection : System.Collections.Generic.IEnumerable<IxcCPWebTemplate>
    {
        IxcCPWebTemplate this[int iIndex] { get; }
    }

    public interface IxcCPWebTemplate
    {
        int Id { get; }
        bool IsHidden { get; }
        bool IsRootWebOnly { get; }
        bool IsSubWebOnly { get;}
        bool IsCustomTemplate { get; }
        /// <summary>
        /// Unsigned, like the Lcid argument of GetAvailableWebTemplates.
        /// </summary>
        uint Lcid { get; }
        string Name { get; }
        string Title { get;}
        int CompatibilityLevel { get; }
        string DisplayCategory { get; }
        
    }
}
