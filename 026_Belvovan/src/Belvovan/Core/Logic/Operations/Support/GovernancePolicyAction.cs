namespace galsaRio.Logic
{
    /// <summary>
    /// Rule ids of governance policy actions that are kept apart when a policy template is applied:
    /// the converted list and site rules (23 and 24) keep the names given to them, every other rule
    /// gets the policy name appended.
    /// </summary>
    public enum GovernancePolicyAction
    {
        Converted_Lists = 23,
        Converted_Sites = 24
    }
}
