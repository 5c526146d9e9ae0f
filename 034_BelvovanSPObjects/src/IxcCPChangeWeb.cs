namespace Belvovan.SPObjects
{
    /// <summary>
    /// Change-log entry for a web; callers only tell it apart by its type.
    /// </summary>
    public interface IxcCPChangeWeb
    {
    }
}
