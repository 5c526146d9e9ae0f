namespace xcAdmin
{
    /// <summary>
    /// Node ids of the tree entities built in code: the farm node is always 1.
    /// </summary>
    public static class EntityType
    {
        public const int Farm = 1;
    }
}
