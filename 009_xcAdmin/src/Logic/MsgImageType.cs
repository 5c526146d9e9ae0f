namespace xcAdmin.Logic
{
    /// <summary>
    /// The icon of a MenuCommon.ShowMessage alert: its number names the "icon" style class, as xcPageProto.AlertType does.
    /// </summary>
    public enum MsgImageType
    {
        None,
        Info,
        OK,
        Warning,
        Error
    }
}
