/*
 * Starts an outgoing audio call through the shared CallManager. It creates the call, starts the
 * one exposed as outgoing, then wraps the current call.
 */
using AuraPlugin.Helper;
using AuraPlugin.Shared.Classes;

namespace AuraPlugin.Types.Cls.sdk_classes
{
    public class AppCallManager : IAppCallManager
    {
        public AppCall CreateAndStartAudioCall(string toNumber)
        {
            CallManager callManager = CallManager.GetInstance();
            callManager.CreateAudioCall(toNumber);
            callManager.StartCall(CallManager.OutgoingCall);
            return AppCall.FromSDK(CallManager.CurrentCall);
        }
    }
}
