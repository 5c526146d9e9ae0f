namespace galsaRio.Logic
{
    /// <summary>What saving an anomalous-activity row does (its status field): 0 nothing, 1 insert, 2 update.</summary>
    public enum crudStatus
    {
        none = 0,
        create = 1,
        update = 2
    }
}
