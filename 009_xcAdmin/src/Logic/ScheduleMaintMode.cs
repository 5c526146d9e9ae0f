namespace xcAdmin.Logic
{
    /// <summary>
    /// The modes of the schedule control's form (ScheduleMaint.FormMaintMode), by name.
    /// </summary>
    public enum ScheduleMaintMode
    {
        Insert,
        Update
    }
}
