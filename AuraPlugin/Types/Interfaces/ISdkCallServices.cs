/*
 * Getters for the call, call log and call feature services, each of which may return null.
 */
using AuraPlugin.Types.Cls.sdk_classes;

namespace AuraPlugin.Types.Interfaces
{
    public interface ISdkCallServices
    {
        AppCallService? GetCallService();
        AppCallLogService? GetCallLogService();
        AppCallFeatureService? GetCallFeatureService();
    }
}
