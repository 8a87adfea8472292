namespace PCMigrater
{
    /// <summary>
    /// How the data goes from the old PC to the new one: over the network or on a removable disk.
    /// </summary>
    public enum MigrateChannel
    {
        NETWORK,
        DISK
    }
}
