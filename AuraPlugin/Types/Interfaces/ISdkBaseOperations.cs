/*
 * SDK user and client access and teardown, resolved to the shared wrapper singleton.
 */
using AuraPlugin.Types.Cls.sdk_classes;

namespace AuraPlugin.Types.Interfaces
{
    public interface ISdkBaseOperations
    {
        AppUser GetUserInstance();
        AppClient GetClientInstance();
        void RemoveUser();
        void ShutdownClient();
    }
}
