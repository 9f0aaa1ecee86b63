/*
 * Copies an Avaya SDK capability's Allowed flag and denial reason into settable properties and
 * keeps the SDK object for ToSdk. FromSDK maps null to null, and the parameterless constructor
 * yields an unbound instance.
 */
using Avaya.ClientServices;

namespace AuraPlugin.Types.Cls.sdk_classes
{
    public class AppCapability
    {
        public bool Allowed { get; set; }
        public CapabilityDenialReason DenialReason { get; set; }

        #region sdk
        private Capability _capability;

        public AppCapability()
        {
        }

        public AppCapability(Capability capability)
        {
            _capability = capability;
            Allowed = capability.Allowed;
            DenialReason = capability.DenialReason;
        }
        public static AppCapability FromSDK(Capability capability)
        {
            if (capability == null) { return null; };
            return new AppCapability(capability);
        }

        public Capability ToSdk() { return _capability; }
        #endregion
    }
}
