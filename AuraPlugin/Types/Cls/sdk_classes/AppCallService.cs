/*
 * Copies the Avaya SDK call service's VoIP and video capabilities and its call list into app
 * wrappers, and reports the two capabilities as a voice/video pair.
 */
using Avaya.ClientServices;
using AuraPlugin.Helper;
using System.Collections.Generic;
using System.Linq;

namespace AuraPlugin.Types.Cls.sdk_classes
{
    public class AppCallService
    {
        public AppCapability VoIPCallingCapability { get; set; }
        public AppCapability VideoCapability { get; set; }
        public System.Collections.ObjectModel.ReadOnlyCollection<AppCall> Calls { get; set; }

        #region sdk
        private CallService _sdkObj;

        public AppCallService()
        {
        }

        public AppCallService(CallService sdkObj)
        {
            _sdkObj = sdkObj;
            VoIPCallingCapability = AppCapability.FromSDK(sdkObj.VoIPCallingCapability);
            VideoCapability = AppCapability.FromSDK(sdkObj.VideoCapability);
            // A null SDK list stays null. Otherwise each call is wrapped through AppCall.FromSDK
            // into a new read-only list, so calls added later do not appear.
            Calls = sdkObj.Calls == null ? null : sdkObj.Calls.Select(c => AppCall.FromSDK(c)).ToList().AsReadOnly();
        }
        public static AppCallService FromSDK(CallService sdkObj)
        {
            if (sdkObj == null) { return null; };
            return new AppCallService(sdkObj);
        }

        public CallService ToSdk() { return _sdkObj; }
        #endregion

        #region Methods
        /// <summary>
        /// Both capabilities must be set, because they are dereferenced directly. The result is an
        /// anonymous object with voice and video members.
        /// </summary>
        public virtual object GetCallServiceCapabilities()
        {
            return new { voice = VoIPCallingCapability.CapabilityToAllowedDenied(), video = VideoCapability.CapabilityToAllowedDenied() };
        }
        #endregion
    }
}
