/*
 * Wraps the Avaya SDK call feature service. Construction copies the park and unpark capabilities
 * into AppCapability objects. The two feature methods forward to the held SDK object and turn its
 * completion handler into an Action<FeatureException>.
 */
using Avaya.ClientServices;
using AuraPlugin.Types.Cls.sdk_classes;
using System;
using static Avaya.ClientServices.CallFeatureService;
namespace AuraPlugin.Types.Cls.sdk_classes
{
    public class AppCallFeatureService
    {
        public AppCapability UnparkCallCapability { get; set; }
        public AppCapability ParkCallCapability { get; set; }

        #region sdk
        private CallFeatureService _sdkObj;

        /// <summary>
        /// Creates an unbound wrapper: the capabilities stay null, ToSdk returns null, and both
        /// feature methods do nothing.
        /// </summary>
        public AppCallFeatureService()
        {
        }

        public AppCallFeatureService(CallFeatureService sdkObj)
        {
            _sdkObj = sdkObj;
            UnparkCallCapability = AppCapability.FromSDK(sdkObj.UnparkCallCapability);
            ParkCallCapability = AppCapability.FromSDK(sdkObj.ParkCallCapability);
        }
        public static AppCallFeatureService FromSDK(CallFeatureService sdkObj)
        {
            if (sdkObj == null) { return null; };
            return new AppCallFeatureService(sdkObj);
        }

        public CallFeatureService ToSdk() { return _sdkObj; }
        #endregion

        #region Methods
        /// <summary>
        /// With no SDK object bound, the call is skipped and the callback is never invoked.
        /// Otherwise the callback receives the SDK's FeatureException, and a null callback simply
        /// discards it.
        /// </summary>
        public virtual void ParkCall(Action<FeatureException> callback)
        {
            if (_sdkObj != null)
            {
                _sdkObj.ParkCall(new FeatureCompletionHandler((FeatureException err) =>
                {
                    callback?.Invoke(err);
                }));
            }
        }

        public virtual void UnparkCall(string extension, Action<FeatureException> callback)
        {
            if (_sdkObj != null)
            {
                _sdkObj.UnparkCall(extension, new FeatureCompletionHandler((FeatureException err) =>
                {
                    callback?.Invoke(err);
                }));
            }
        }
        #endregion
    }
}
