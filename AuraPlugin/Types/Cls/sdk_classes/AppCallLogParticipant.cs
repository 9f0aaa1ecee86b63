/*
 * Copies a call-log participant from the Avaya SDK into plain settable properties (addresses,
 * display name, source type, entry and leave times, and role flags) and keeps the SDK object for
 * ToSdk.
 */
using Avaya.ClientServices;
using System;
using System.ComponentModel;

namespace AuraPlugin.Types.Cls.sdk_classes
{
    public class AppCallLogParticipant
    {
        public string RemoteAddress { get; set; }
        public string RemoteNumber { get; set; }
        public string DisplayName { get; set; }
        public CallLogAddressSourceType SourceType { get; set; }
        public DateTime EnterTime { get; set; }
        public DateTime LeaveTime { get; set; }
        public bool IsModerator { get; set; }
        public bool IsRestrictedParticipant { get; set; }

        #region sdk
        private CallLogParticipant _sdkObj;

        public AppCallLogParticipant()
        {
        }

        /// <summary>
        /// Requires a non-null argument, because every property is read from it; FromSDK returns
        /// null for a null input instead of calling this. Values are copied once, so later SDK
        /// changes are not seen.
        /// </summary>
        public AppCallLogParticipant(CallLogParticipant sdkObj)
        {
            _sdkObj = sdkObj;
            RemoteAddress = sdkObj.RemoteAddress;
            RemoteNumber = sdkObj.RemoteNumber;
            DisplayName = sdkObj.DisplayName;
            SourceType = sdkObj.SourceType;
            EnterTime = sdkObj.EnterTime;
            LeaveTime = sdkObj.LeaveTime;
            IsModerator = sdkObj.IsModerator;
            IsRestrictedParticipant = sdkObj.IsRestrictedParticipant;
        }
        public static AppCallLogParticipant FromSDK(CallLogParticipant sdkObj)
        {
            if (sdkObj == null) { return null; };
            return new AppCallLogParticipant(sdkObj);
        }

        public CallLogParticipant ToSdk() { return _sdkObj; }
        #endregion
    }
}
