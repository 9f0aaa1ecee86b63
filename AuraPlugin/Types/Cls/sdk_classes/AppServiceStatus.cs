/*
 * Copies whether an Avaya SDK service is enabled, and why it is disabled, into settable properties
 * and keeps the SDK status for ToSdk. FromSDK maps null to null, and the parameterless constructor
 * gives an unbound instance.
 */
using Avaya.ClientServices;

namespace AuraPlugin.Types.Cls.sdk_classes
{
    public class AppServiceStatus
    {
        public bool IsEnabled { get; set; }
        public ServiceStatus.DisabledReasons DisabledReason { get; set; }
        public CapabilityDenialReason DenialReason { get; set; }

        #region sdk
        private ServiceStatus _sdkObj;

        public AppServiceStatus()
        {
        }

        public AppServiceStatus(ServiceStatus sdkObj)
        {
            _sdkObj = sdkObj;
            IsEnabled = sdkObj.IsEnabled;
            DisabledReason = sdkObj.DisabledReason;
        }
        public static AppServiceStatus FromSDK(ServiceStatus sdkObj)
        {
            if (sdkObj == null) { return null; };
            return new AppServiceStatus(sdkObj);
        }

        public ServiceStatus ToSdk() { return _sdkObj; }
        #endregion
    }
}
