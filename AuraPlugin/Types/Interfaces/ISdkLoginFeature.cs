/*
 * Starts, restarts and clears the SDK client and user, through the shared wrapper.
 */
using AuraPlugin.SocketHandling.IncomingHandlers;

namespace AuraPlugin.Types.Interfaces
{
    public interface ISdkLoginFeature
    {
        void RestartClient();
        void StartClient();
        void ClearClientAndUserInstance();
    }
}
