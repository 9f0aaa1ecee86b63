/*
 * Builds an app-side view of an Avaya SDK user by wrapping its voice messaging, call and call-log
 * services and their statuses, each through the matching FromSDK. The SDK user is kept for ToSdk.
 */
using Avaya.ClientServices;

namespace AuraPlugin.Types.Cls.sdk_classes
{
    public class AppUser
    {
        public AppServiceStatus VoiceMessagingServiceStatus { get; set; }
        public AppCallService CallService { get; set; }
        public AppServiceStatus CallServiceStatus { get; set; }
        public AppCallLogService CallLogService { get; set; }
        public AppServiceStatus CallLogServiceStatus { get; set; }

        #region SDK
        private User _sdkObj;

        public AppUser()
        {
        }

        /// <summary>
        /// Each nested wrapper is built once here, so it reflects the user's services at this
        /// moment. The status and call-service wrappers come out null when the SDK returns null.
        /// </summary>
        public AppUser(User sdkObj)
        {
            _sdkObj = sdkObj;
            VoiceMessagingServiceStatus = AppServiceStatus.FromSDK(sdkObj.VoiceMessagingServiceStatus);
            CallService = AppCallService.FromSDK(sdkObj.CallService);
            CallServiceStatus = AppServiceStatus.FromSDK(sdkObj.CallServiceStatus);
            CallLogService = AppCallLogService.FromSDK(sdkObj.CallLogService);
            CallLogServiceStatus = AppServiceStatus.FromSDK(sdkObj.CallLogServiceStatus);
        }
        public static AppUser FromSDK(User sdkObj)
        {
            if (sdkObj == null) { return null; };
            return new AppUser(sdkObj);
        }

        public User ToSdk() { return _sdkObj; }
        #endregion
    }
}
