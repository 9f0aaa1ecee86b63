/*
 * Wraps call-log objects from the Avaya SDK in classes with settable properties. The constructors
 * copy the SDK values when they run and keep the original object for ToSdk. AppCallLogService
 * copies the service's log list and capabilities. Its remove methods unwrap items back to SDK
 * objects and wrap the SDK's asynchronous status in AppCallLogOperationStatusArgs before calling
 * the caller's callback. AppCallLogItem can also derive a numeric string id by hashing its own
 * fields. The properties are set once, so later SDK changes show only in a newly built wrapper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Avaya.ClientServices;
using AuraPlugin.Helper;

namespace AuraPlugin.Types.Cls.sdk_classes
{
    /// <summary>
    /// One call-log entry; an instance made with the parameterless constructor has no SDK object,
    /// so its ToSdk returns null.
    /// </summary>
    public class AppCallLogItem
    {
        #region == Attributes ==

        /// <summary>
        /// The SDK item, returned by ToSdk so that service operations act on the real entry.
        /// </summary>
        private CallLogItem _sdkObj;
        public String RemoteNumber { get; set; }
        public String LocalUserName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public CallType CallType { get; set; }
        public bool IsIgnored { get; set; }
        public CallLogItemActionType ActionType { get; set; }
        public CallLogItemSourceType SourceType { get; set; }
        public int DurationInSeconds { get; set; }
        public int TotalCallDurationInSeconds { get; set; }
        public int InstanceId { get; set; }
        public bool IsRemote { get; set; }
        public bool IsConference { get; set; }
        public bool WasCallAConference { get; set; }
        public bool IsAutomaticCallDistributionCall { get; set; }
        public bool IsCallerIdPrivate { get; set; }
        public String Subject { get; set; }
        public int CallCount { get; set; }
        public AppCapability RedialCapability { get; set; }
        public MissedCallReason MissedCallReason { get; set; }
        public CallLogItemReadStatus ReadStatus { get; set; }
        public ReadOnlyCollection<AppCallLogItem> CallEvents { get; set; }
        public ReadOnlyCollection<AppCallLogParticipant> RemoteParticipants { get; set; }
        #endregion


        #region == Constructors ==
        public AppCallLogItem() { }
        /// <summary>
        /// sdkObj must be non-null; FromSDK performs that check.
        /// </summary>
        public AppCallLogItem(CallLogItem sdkObj)
        {
            _sdkObj = sdkObj;
            RemoteNumber = sdkObj.RemoteNumber;
            LocalUserName = sdkObj.LocalUserName;
            StartTime = sdkObj.StartTime;
            EndTime = sdkObj.EndTime;
            CallType = sdkObj.CallType;
            IsIgnored = sdkObj.IsIgnored;
            ActionType = sdkObj.ActionType;
            SourceType = sdkObj.SourceType;
            DurationInSeconds = sdkObj.DurationInSeconds;
            TotalCallDurationInSeconds = sdkObj.TotalCallDurationInSeconds;
            InstanceId = sdkObj.InstanceId;
            IsRemote = sdkObj.IsRemote;
            IsConference = sdkObj.IsConference;
            WasCallAConference = sdkObj.WasCallAConference;
            IsAutomaticCallDistributionCall = sdkObj.IsAutomaticCallDistributionCall;
            IsCallerIdPrivate = sdkObj.IsCallerIdPrivate;
            Subject = sdkObj.Subject;
            CallCount = sdkObj.CallCount;
            RedialCapability = AppCapability.FromSDK(sdkObj.RedialCapability);
            MissedCallReason = sdkObj.MissedCallReason;
            ReadStatus = sdkObj.ReadStatus;
            // Nested events are wrapped through FromSDK, so their own CallEvents are converted
            // too; a null SDK collection stays null instead of becoming empty.
            CallEvents = sdkObj.CallEvents?.Select(c => FromSDK(c)).ToList().AsReadOnly();
            RemoteParticipants = sdkObj.RemoteParticipants?.Select(c => AppCallLogParticipant.FromSDK(c)).ToList().AsReadOnly();
        }
        #endregion


        /// <summary>
        /// Converter
        /// </summary>
        public static AppCallLogItem FromSDK(CallLogItem sdkObj)
        {
            if (sdkObj == null) return null;
            return new AppCallLogItem(sdkObj);
        }
        public CallLogItem ToSdk()
        {
            return _sdkObj;
        }

        /// <summary>
        /// This is a workaround to generate unique callLogId
        /// as Avaya doesn't offer such method at the moment
        /// </summary>
        /// <returns>unique id as string</returns>
        public virtual String GenerateUniqueIdForCallLog()
        {
            // Joins the Unix seconds of start and end, the remote number, the local user name, the
            // instance id and the action name with "-", e.g. "100-160-123-u1-5-" plus the action
            // name. Null strings become empty, so a missing remote number gives "100-160--u1-…".
            // Entries that match in all six fields get the same id.
            var source = String.Join("-", new object[] { StartTime.ToUnixTimeSeconds(), EndTime.ToUnixTimeSeconds(), RemoteNumber ?? String.Empty, LocalUserName ?? String.Empty, InstanceId, ActionType.ToString() });
            using (var sha256 = SHA256.Create())
            {
                // Only the first 8 of the 32 SHA-256 bytes are read as a UInt64 in BitConverter's
                // byte order and printed in decimal, so the id is at most 20 digits long.
                return BitConverter.ToUInt64(sha256.ComputeHash(Encoding.UTF8.GetBytes(source)), 0).ToString();
            }
        }
    }


    public class AppCallLogOperationStatusArgs
    {
        #region == Attributes ==

        /// <summary>
        /// The SDK arguments, returned by ToSdk; null when the parameterless constructor was used.
        /// </summary>
        private CallLogOperationStatusArgs _sdkObj;
        public CallLogOperationStatus OperationStatus { get; set; }
        #endregion


        #region == Constructors ==
        public AppCallLogOperationStatusArgs() { }
        /// <summary>
        /// sdkObj must be non-null; FromSDK performs that check.
        /// </summary>
        public AppCallLogOperationStatusArgs(CallLogOperationStatusArgs sdkObj)
        {
            _sdkObj = sdkObj;
            OperationStatus = sdkObj.OperationStatus;
        }
        #endregion


        /// <summary>
        /// Converter
        /// </summary>
        public static AppCallLogOperationStatusArgs FromSDK(CallLogOperationStatusArgs sdkObj)
        {
            if (sdkObj == null) return null;
            return new AppCallLogOperationStatusArgs(sdkObj);
        }
        public CallLogOperationStatusArgs ToSdk()
        {
            return _sdkObj;
        }
    }


    /// <summary>
    /// Service-level wrapper whose remove calls forward to the SDK service and wrap the results.
    /// </summary>
    public class AppCallLogService
    {
        #region == Attributes ==

        private CallLogService _sdkObj;
        public ReadOnlyCollection<AppCallLogItem> CallLogs { get; set; }
        public AppCapability NetworkCallLogsCapability { get; set; }
        public AppCapability AddCallLogsCapability { get; set; }
        public AppCapability RemoveCallLogsCapability { get; set; }
        public AppCapability MarkCallLogsAsReadCapability { get; set; }
        #endregion


        #region == Constructors ==
        public AppCallLogService() { }
        public AppCallLogService(CallLogService sdkObj)
        {
            _sdkObj = sdkObj;
            // CallLogs is null when the SDK list is null; each entry becomes an AppCallLogItem
            // that keeps its SDK item for later removal.
            CallLogs = sdkObj.CallLogs?.Select(c => AppCallLogItem.FromSDK(c)).ToList().AsReadOnly();
            NetworkCallLogsCapability = AppCapability.FromSDK(sdkObj.NetworkCallLogsCapability);
            AddCallLogsCapability = AppCapability.FromSDK(sdkObj.AddCallLogsCapability);
            RemoveCallLogsCapability = AppCapability.FromSDK(sdkObj.RemoveCallLogsCapability);
            MarkCallLogsAsReadCapability = AppCapability.FromSDK(sdkObj.MarkCallLogsAsReadCapability);
        }
        #endregion


        /// <summary>
        /// Converter
        /// </summary>
        public static AppCallLogService FromSDK(CallLogService sdkObj)
        {
            if (sdkObj == null) return null;
            return new AppCallLogService(sdkObj);
        }
        public CallLogService ToSdk()
        {
            return _sdkObj;
        }


        /// <summary>
        /// Deletes call log item from database.
        /// </summary>
        /// <param name="items">List with call log items to be removed.</param>
        /// <param name="callback">Callback that is called when the call log is deleted.</param>
        public virtual void RemoveCallLogItem(List<AppCallLogItem> items, Action<AppCallLogOperationStatusArgs> callback)
        {
            // Without an SDK service, nothing happens and the callback is never called.
            if (_sdkObj != null)
            {
                // items must be non-null; each is unwrapped through ToSdk, so items built with the
                // parameterless constructor contribute null entries.
                var logs = items.Select(c => c.ToSdk()).ToList();

                _sdkObj.RemoveCallLogItem(new CallLogOperationData(logs), delegate (CallLogOperationStatusArgs opResult)
                {
                    // The SDK result is wrapped so the caller can check OperationStatus, for
                    // example Failed; a null opResult arrives as null.
                    callback?.Invoke(AppCallLogOperationStatusArgs.FromSDK(opResult));
                });
            }
        }


        /// <summary>
        /// Deletes all call log items from database.
        /// </summary>
        /// <param name="callback">Callback that is called when the call log is deleted.</param>
        public virtual void RemoveAllCallLogItems(Action<AppCallLogOperationStatusArgs> callback)
        {
            // Without an SDK service, nothing happens and the callback is never called.
            if (_sdkObj != null)
            {
                _sdkObj.RemoveAllCallLogItems(delegate (CallLogOperationStatusArgs opResult)
                {
                    callback?.Invoke(AppCallLogOperationStatusArgs.FromSDK(opResult));
                });
            }
        }


        /// <summary>
        /// Getter current Call Log Service Capabilities
        /// </summary>
        public virtual dynamic GetCallLogServiceCurrentCapabilities()
        {
            // Returns an anonymous object with camelCase keys, one for each of the four
            // capabilities. Each capability property is read directly and passed through
            // CapabilityToAllowedDenied.
            return new
            {
                networkCallLogsCapability = NetworkCallLogsCapability.CapabilityToAllowedDenied(),
                addCallLogsCapability = AddCallLogsCapability.CapabilityToAllowedDenied(),
                removeCallLogsCapability = RemoveCallLogsCapability.CapabilityToAllowedDenied(),
                markCallLogsAsReadCapability = MarkCallLogsAsReadCapability.CapabilityToAllowedDenied(),
            };
        }
    }
}
