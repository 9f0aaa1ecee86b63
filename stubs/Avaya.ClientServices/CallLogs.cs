// Stand-in for the Avaya Client SDK and the Aura servers behind it: the call log service. Every call
// that was placed or rang leaves an item in the user's journal on the server (kept for the process); an
// item's remote party takes its name from the contact directory, again when the directory changes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Avaya.ClientServices
{
    public class CallLogServiceEventArgs : EventArgs
    {
        internal CallLogServiceEventArgs(IEnumerable<CallLogItem> callLogItems)
        {
            CallLogItems = callLogItems;
        }

        public IEnumerable<CallLogItem> CallLogItems { get; }
    }

    public class CallLogOperationStatusArgs
    {
        internal CallLogOperationStatusArgs(CallLogOperationStatus operationStatus)
        {
            OperationStatus = operationStatus;
        }

        public CallLogOperationStatus OperationStatus { get; }
    }

    public class CallLogOperationData
    {
        public CallLogOperationData(List<CallLogItem> items)
        {
            Items = items?.Where(i => i != null).ToList() ?? new List<CallLogItem>();
        }

        internal List<CallLogItem> Items { get; }
    }

    public class CallLogParticipant
    {
        internal CallLogParticipant()
        {
        }

        public string RemoteAddress { get; internal set; }
        public string RemoteNumber { get; internal set; }
        public string DisplayName { get; internal set; }
        public CallLogAddressSourceType SourceType { get; internal set; }
        public DateTime EnterTime { get; internal set; }
        public DateTime LeaveTime { get; internal set; }
        public bool IsModerator { get; internal set; }
        public bool IsRestrictedParticipant { get; internal set; }
    }

    public class CallLogItem
    {
        internal CallLogItem()
        {
        }

        public string RemoteNumber { get; internal set; }
        public string LocalUserName { get; internal set; }
        public DateTime StartTime { get; internal set; }
        public DateTime EndTime { get; internal set; }
        public CallType CallType { get; internal set; }
        public bool IsIgnored { get; internal set; }
        public CallLogItemActionType ActionType { get; internal set; }
        public CallLogItemSourceType SourceType { get; internal set; }
        public int DurationInSeconds { get; internal set; }
        public int TotalCallDurationInSeconds { get; internal set; }
        public int InstanceId { get; internal set; }
        public bool IsRemote { get; internal set; }
        public bool IsConference { get; internal set; }
        public bool WasCallAConference { get; internal set; }
        public bool IsAutomaticCallDistributionCall { get; internal set; }
        public bool IsCallerIdPrivate { get; internal set; }
        public string Subject { get; internal set; }
        public int CallCount { get; internal set; }
        public Capability RedialCapability { get; internal set; }
        public MissedCallReason MissedCallReason { get; internal set; }
        public CallLogItemReadStatus ReadStatus { get; internal set; }
        public IEnumerable<CallLogItem> CallEvents { get; internal set; }
        public IEnumerable<CallLogParticipant> RemoteParticipants { get; internal set; }
    }

    public class CallLogService
    {
        private readonly User user;

        internal CallLogService(User user)
        {
            this.user = user;
        }

        public event EventHandler<CallLogServiceEventArgs> CallLogsAdded;
        public event EventHandler<CallLogServiceEventArgs> CallLogsLoaded;
        public event EventHandler<CallLogServiceEventArgs> CallLogsRemoved;
        public event EventHandler<CallLogServiceEventArgs> CallLogsUpdated;
        public event EventHandler CallLogServiceCapabilitiesChanged;

        /// <summary>The user's call log items, oldest first.</summary>
        public ReadOnlyCollection<CallLogItem> CallLogs
        {
            get
            {
                lock (Switch.Gate)
                {
                    return Journal.ToList().AsReadOnly();
                }
            }
        }

        /// <summary>The server keeps the journal when the PPM server does call journaling.</summary>
        public Capability NetworkCallLogsCapability =>
            Capability.When(user.Configuration.PpmConfiguration?.Enabled == true && user.Configuration.PpmConfiguration.CallJournalingEnabled);

        public Capability AddCallLogsCapability => Capability.NotSupported();

        public Capability RemoveCallLogsCapability => Capability.Allow();

        public Capability MarkCallLogsAsReadCapability => Capability.NotSupported();

        private List<CallLogItem> Journal => Switch.Journal(user.JournalKey);

        /// <summary>The journal is always in step with the server: calls back at once and raises nothing.</summary>
        public void ResynchronizeCallLogItems(Action<CallLogOperationStatusArgs> completion)
        {
            Notifier.Run(() => completion?.Invoke(new CallLogOperationStatusArgs(CallLogOperationStatus.Success)));
        }

        /// <summary>Removes the given items; fails when none of them is in the journal.</summary>
        public void RemoveCallLogItem(CallLogOperationData data, Action<CallLogOperationStatusArgs> completion)
        {
            var notifier = new Notifier();
            List<CallLogItem> removed;
            lock (Switch.Gate)
            {
                removed = (data?.Items ?? new List<CallLogItem>()).Distinct().Where(item => Journal.Remove(item)).ToList();
            }
            if (removed.Count > 0)
            {
                notifier.Add(() => CallLogsRemoved?.Invoke(this, new CallLogServiceEventArgs(removed)));
            }
            CallLogOperationStatus status = removed.Count > 0 ? CallLogOperationStatus.Success : CallLogOperationStatus.Failed;
            notifier.Add(() => completion?.Invoke(new CallLogOperationStatusArgs(status)));
            notifier.Raise();
        }

        public void RemoveAllCallLogItems(Action<CallLogOperationStatusArgs> completion)
        {
            var notifier = new Notifier();
            List<CallLogItem> removed;
            lock (Switch.Gate)
            {
                removed = Journal.ToList();
                Journal.Clear();
            }
            if (removed.Count > 0)
            {
                notifier.Add(() => CallLogsRemoved?.Invoke(this, new CallLogServiceEventArgs(removed)));
            }
            notifier.Add(() => completion?.Invoke(new CallLogOperationStatusArgs(CallLogOperationStatus.Success)));
            notifier.Raise();
        }

        /// <summary>Journals an ended call (under the lock).</summary>
        internal void Add(CallLogItem item, Notifier notifier)
        {
            Journal.Add(item);
            notifier.Add(() => CallLogsAdded?.Invoke(this, new CallLogServiceEventArgs(new List<CallLogItem> { item })));
        }

        /// <summary>The directory changed: items whose remote party now has another name in it are updated.</summary>
        internal void ResolveNames(Notifier notifier)
        {
            var updated = new List<CallLogItem>();
            lock (Switch.Gate)
            {
                foreach (CallLogItem item in Journal)
                {
                    bool renamed = false;
                    foreach (CallLogParticipant participant in item.RemoteParticipants ?? Enumerable.Empty<CallLogParticipant>())
                    {
                        string name = user.FindContactName(participant.RemoteAddress);
                        if ((name ?? participant.RemoteNumber) != participant.DisplayName)
                        {
                            participant.DisplayName = name ?? participant.RemoteNumber;
                            participant.SourceType = name != null ? CallLogAddressSourceType.Contact : CallLogAddressSourceType.Unknown;
                            renamed = true;
                        }
                    }
                    if (renamed)
                    {
                        updated.Add(item);
                    }
                }
            }
            if (updated.Count > 0)
            {
                notifier.Add(() => CallLogsUpdated?.Invoke(this, new CallLogServiceEventArgs(updated)));
            }
        }

        /// <summary>On registration: the journal is loaded from the server.</summary>
        internal void Announce(Notifier notifier)
        {
            List<CallLogItem> items;
            lock (Switch.Gate)
            {
                items = Journal.ToList();
            }
            notifier.Add(() => CallLogServiceCapabilitiesChanged?.Invoke(this, EventArgs.Empty));
            notifier.Add(() => CallLogsLoaded?.Invoke(this, new CallLogServiceEventArgs(items)));
        }
    }
}
