/*
 * Two parameterless callback types and a two-value Server or Client role enum.
 */
namespace ioChannel
{
    public delegate void doMigrate();

    public delegate void doUpdateConnectedStatus();

    public enum ChannelModeEnum
    {
        Server,
        Client
    }
}
