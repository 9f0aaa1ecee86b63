/*
 * Voicemail number and messaging status, where the status is untyped.
 */
namespace AuraPlugin.Types.Interfaces
{
    public interface ISdkVoicemailFeature
    {
        string GetVoicemailNumber();
        object GetVoiceMessagingStatus();
    }
}
