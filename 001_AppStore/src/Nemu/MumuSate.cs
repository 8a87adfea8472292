namespace AppStore.Nemu
{
    /// <summary>
    /// State of the emulator: idle, not installed, downloading, installing, installed, starting,
    /// started, start failed.
    /// </summary>
    public enum MumuSate
    {
        IDEL,
        NOINSTALL,
        DOWNING,
        INSTALLING,
        INSTALLED,
        STARTING,
        STARTSUC,
        STARTERROR
    }
}
