// Stand-in for the Discord rich-presence client: no Discord client runs here, so the updater
// never opens a connection and Shutdown has nothing to close.
namespace Updater
{
    internal static class DiscordRpc
    {
        internal static void Shutdown()
        {
        }
    }
}
