namespace Belvovan.SPObjects
{
    /// <summary>
    /// Change-log entry for a site collection; callers only tell it apart by its type.
    /// </summary>
    public interface IxcCPChangeSite
    {
    }
}
