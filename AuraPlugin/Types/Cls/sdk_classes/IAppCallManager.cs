
/*
 * Creates and starts an audio call to a number, returning the call.
 */
namespace AuraPlugin.Types.Cls.sdk_classes
{
    public interface IAppCallManager
    {
        AppCall CreateAndStartAudioCall(string toNumber);
    }
}
