/// <summary>
/// Top-level enum with two kinds, Activity = 0 and Audit = 1.
/// </summary>
public enum UsersToExclude
{
    Activity = 0,
    Audit = 1
}
