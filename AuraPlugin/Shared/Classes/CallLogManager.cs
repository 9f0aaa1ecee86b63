/*
 * Relays CallLogService events through one shared CallLogManager and keeps a static snapshot of
 * the call log list and of the last resynchronization status. AddCallLogServiceEvents hooks the
 * service's events. Each add, load, remove or update is forwarded to this class's matching event
 * and then triggers GetCallLog, which refreshes CallLogItems. GetCallLog reads
 * CallLogServiceInstance, so that field must be set before any of these events fire, or a
 * NullReferenceException is thrown.
 */
using Avaya.ClientServices;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

#pragma warning disable
namespace AuraPlugin.Shared.Classes
{
    [ExcludeFromCodeCoverage]
    internal class CallLogManager
    {
        public static CallLogService CallLogServiceInstance;
        public static CallLogOperationStatusArgs CallLogStatus;
        public static IEnumerable<CallLogItem> CallLogItems;
        public static CallLogManager CallLogManagerInstance;

        public event EventHandler<CallLogServiceEventArgs> CallLogAdded;
        public event EventHandler<CallLogServiceEventArgs> CallLogLoaded;
        public event EventHandler<CallLogServiceEventArgs> CallLogRemoved;
        public event EventHandler<CallLogServiceEventArgs> CallLogUpdated;
        public event EventHandler CallLogServiceCapabilitiesChanged;

        public static CallLogManager GetInstance()
        {
            if (CallLogManagerInstance == null)
            {
                CallLogManagerInstance = new CallLogManager();
            }

            return CallLogManagerInstance;
        }

        /// <summary>
        /// The service passed in is subscribed independently of CallLogServiceInstance. Removal
        /// needs the same manager instance, since delegate equality compares target and method.
        /// </summary>
        public void AddCallLogServiceEvents(CallLogService callLogService)
        {
            callLogService.CallLogsAdded += new EventHandler<CallLogServiceEventArgs>(CallLogsAdded);
            callLogService.CallLogsLoaded += new EventHandler<CallLogServiceEventArgs>(CallLogsLoaded);
            callLogService.CallLogsRemoved += new EventHandler<CallLogServiceEventArgs>(CallLogsRemoved);
            callLogService.CallLogsUpdated += new EventHandler<CallLogServiceEventArgs>(CallLogsUpdated);
            callLogService.CallLogServiceCapabilitiesChanged += new EventHandler(CallLogService_CallLogServiceCapabilitiesChanged);
        }

        public void RemoveCallLogServiceEvents(CallLogService callLogService)
        {
            callLogService.CallLogsAdded -= new EventHandler<CallLogServiceEventArgs>(CallLogsAdded);
            callLogService.CallLogsLoaded -= new EventHandler<CallLogServiceEventArgs>(CallLogsLoaded);
            callLogService.CallLogsRemoved -= new EventHandler<CallLogServiceEventArgs>(CallLogsRemoved);
            callLogService.CallLogsUpdated -= new EventHandler<CallLogServiceEventArgs>(CallLogsUpdated);
            callLogService.CallLogServiceCapabilitiesChanged -= new EventHandler(CallLogService_CallLogServiceCapabilitiesChanged);

        }

        public void CallLogsAdded(object sender, CallLogServiceEventArgs e)
        {
            // Subscribers run before the snapshot is refreshed, so during this call they still see
            // the previous CallLogItems. GetCallLog touches only static fields, so calling it on
            // the shared instance rather than on this one gives the same result.
            CallLogAdded?.Invoke(sender, e);
           
              GetInstance().GetCallLog();


        }
        public void CallLogsLoaded(object sender, CallLogServiceEventArgs e)
        {
            CallLogLoaded?.Invoke(sender, e);

            GetInstance().GetCallLog();
        }
        public void CallLogsRemoved(object sender, CallLogServiceEventArgs e)
        {
            CallLogRemoved?.Invoke(sender, e);

            GetInstance().GetCallLog();
        }
        public void CallLogsUpdated(object sender, CallLogServiceEventArgs e)
        {
            CallLogUpdated?.Invoke(sender, e);

            GetInstance().GetCallLog();
        }

        /// <summary>
        /// Capability changes are forwarded without refreshing the snapshot.
        /// </summary>
        private void CallLogService_CallLogServiceCapabilitiesChanged(object sender, EventArgs e)
        {
            CallLogServiceCapabilitiesChanged?.Invoke(sender, e);
        }


        public void GetCallLog()
        {
            // The callback only records the status. CallLogItems below is taken right after the
            // request is made, not inside the callback.
            CallLogServiceInstance.ResynchronizeCallLogItems(delegate (CallLogOperationStatusArgs logStatus)
            {
                CallLogStatus = logStatus;
            });
            // Enumerable.Reverse is deferred, so CallLogs is read when CallLogItems is enumerated,
            // and the items come out backwards: a list a, b, c yields c, b, a.
            CallLogItems = CallLogServiceInstance.CallLogs.Reverse();
        }
    }
}
