namespace xcAdmin.Logic
{
    /// <summary>
    /// What a page runs through the schedule control (ScheduleMaint.ParentActionMode), by name.
    /// </summary>
    public enum PageCommand
    {
        Report,
        Action,
        Compliance
    }
}
