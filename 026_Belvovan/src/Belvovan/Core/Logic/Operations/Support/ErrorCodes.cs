namespace Belvovan.CPCommon
{
    /// <summary>
    /// Event ids that the traces of fatal errors carry (LoggingUtil.WriteTrace's last argument), so
    /// that each failure can be told apart in the log.
    /// </summary>
    public enum ErrorCodes
    {
        TRAVERSER_TOTALS_FATAL = 5001,
        TRAVERSER_TOTALS_USERS_FATAL = 5002,
        TRAVERSER_TOTALS_ACTIVE_USERS_FATAL = 5003,
        TRAVERSER_PROPERTY_USER_TOTALS_FATAL = 5004
    }
}
