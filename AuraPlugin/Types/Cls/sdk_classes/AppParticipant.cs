/*
 * Copies a call participant's id, display name, address and local-user flag from the Avaya SDK
 * into settable properties and keeps the SDK object for ToSdk. FromSDK returns null for a null
 * participant, while the constructor requires a non-null one because it reads it directly.
 */
using Avaya.ClientServices;
using System.ComponentModel;

namespace AuraPlugin.Types.Cls.sdk_classes
{
    public class AppParticipant
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Address { get; set; }
        public bool IsLocalUser { get; set; }

        #region sdk
        private Participant _sdkObj;

        public AppParticipant()
        {
        }

        public AppParticipant(Participant sdkObj)
        {
            _sdkObj = sdkObj;
            Id = sdkObj.Id;
            DisplayName = sdkObj.DisplayName;
            Address = sdkObj.Address;
            IsLocalUser = sdkObj.IsLocalUser;
        }
        public static AppParticipant FromSDK(Participant sdkObj)
        {
            if (sdkObj == null) { return null; };
            return new AppParticipant(sdkObj);
        }

        public Participant ToSdk() { return _sdkObj; }
        #endregion
    }
}
