namespace Belvovan.Core.Logic.Scheduling
{
    /// <summary>
    /// Vertical alignment of a report parameter's control, read from the report definition's
    /// VerticalAlignment attribute by name.
    /// </summary>
    public enum VerticalAlignment
    {
        NotSet,
        Top,
        Center,
        Bottom
    }
}
