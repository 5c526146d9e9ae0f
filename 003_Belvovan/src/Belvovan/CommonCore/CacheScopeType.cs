namespace Belvovan.CommonCore
{
    /// <summary>
    /// Whom an object put into the cache is meant for: everyone in the application, or only the
    /// user who stored it (the key then carries something of that user's, such as a task id).
    /// </summary>
    public enum CacheScopeType
    {
        Application = 0,
        ScopedToUser = 1
    }
}
