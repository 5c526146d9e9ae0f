namespace Belvovan.SPObjects
{
    /// <summary>
    /// Change-log entry for a folder; callers only tell it apart by its type.
    /// </summary>
    public interface IxcCPChangeFolder
    {
    }
}
