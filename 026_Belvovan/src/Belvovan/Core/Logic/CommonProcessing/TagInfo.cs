namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// A tag of a compliance profile; the profile page sends the list empty.
    /// </summary>
    public class TagInfo
    {
    }
}
