namespace ObroVik
{
    /// <summary>
    /// Object pool bookkeeping; nothing in this game spawns through a pool, so the count stays 0.
    /// </summary>
    public static class SimplePool
    {
        /// <summary>
        /// How many objects the pools have spawned.
        /// </summary>
        public static int totalObjects;
    }
}
