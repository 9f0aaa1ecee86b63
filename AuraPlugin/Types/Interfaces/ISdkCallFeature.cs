/*
 * Call lookups by id, where the first method accepts a null id and both may return null.
 */
using AuraPlugin.Types.Cls.sdk_classes;

namespace AuraPlugin.Types.Interfaces
{
    public interface ISdkCallFeature
    {
        bool IsCallServiceEnabled();
        AppCall? GetCallFromCallId(int? callId);
        AppCall? GetCallToRecover(int callId);
    }
}
