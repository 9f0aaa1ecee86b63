/*
 * Forwards Avaya SDK events to the connected WebSocket clients and to in-process listeners.
 * Init_RequestHandlerEvents attaches handlers to the SDK, call, call-log, device-change and
 * contact singletons. Most handlers convert SDK objects to App* types and pass them to
 * DigestEvent, which picks an outgoing handler by response type and gives it SendToClient.
 * Per-user voicemail and call-removed subscriptions are attached when registration succeeds and
 * detached on unregistration, restart or shutdown. Dispose_RequestHandlerEvents removes the user,
 * detaches everything and then shuts the client down. Bursts of audio-device changes are collapsed
 * through one shared CancellationTokenSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Avaya.ClientServices;

using AuraPlugin.Helper;
using AuraPlugin.Shared.Classes;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.Types.Cls.sdk_classes;
using AuraPlugin.SocketHandling.OutgoingHandlers;

namespace AuraPlugin.SocketHandling.RequestTypeHandlers
{
    public partial class RequestHandler
    {
        /// <summary>
        /// Shared with CalcAndSendSpeakerMicChangeEvent. Each device notification cancels the
        /// pending delay and replaces this source, so only the last notification in a burst reaches
        /// the clients.
        /// </summary>
        CancellationTokenSource deviceChangeDelay = new CancellationTokenSource();


        #region Event Registration

        /// <summary>
        /// Init calls this before LoadHandlers. An event that fires before the outgoing handlers
        /// are loaded finds no match in DigestEvent and is only logged as a warning.
        /// </summary>
        public void Init_RequestHandlerEvents()
        {
            var sdkManager = SDKManager.GetInstance();
            sdkManager.UserRegistrationSuccessfulEvent += SdkManager_UserRegistrationSuccessfulEvent;
            sdkManager.UserRegistrationInProgressEvent += SdkManager_UserRegistrationInProgressEvent;
            sdkManager.UserUnRegistrationSuccessfulEvent += SdkManager_UserUnRegistrationSuccessfulEvent;
            sdkManager.ClientRestartCompletedEvent += SdkManager_ClientRestartCompletedEvent;
            sdkManager.ClientShutdownCompletedEvent += SdkManager_ClientShutdownCompletedEvent;
            sdkManager.RegistrationFailed += SdkManager_RegistrationFailed;
            sdkManager.AllRegistrationsFailed += SdkManager_AllRegistrationsFailed;

            var callManager = CallManager.GetInstance();
            callManager.IncomingCallEvent += CallManager_IncomingCallEvent;
            callManager.CallEndedEvent += CallManager_CallEndedEvent;
            callManager.CallStartedEvent += CallManager_CallStartedEvent;
            callManager.CallEstablishedEvent += CallManager_CallEstablishedEvent;
            callManager.MuteEvent += CallManager_MuteEvent;
            callManager.CallStateChangedEvent += CallManager_CallStateChangedEvent;
            callManager.CallCapabilitiesChanged += CallManager_CapabilitiesChanged;
            callManager.CallServiceCapabilitiesChanged += CallManager_CallServiceCapabilitiesChanged;

            var callLogManager = CallLogManager.GetInstance();
            callLogManager.CallLogAdded += CallLogManager_CallLogAdded;
            callLogManager.CallLogUpdated += CallLogManager_CallLogUpdated;
            callLogManager.CallLogRemoved += CallLogManager_CallLogRemoved;
            callLogManager.CallLogLoaded += CallLogManager_CallLogLoaded;
            callLogManager.CallLogServiceCapabilitiesChanged += CallLogManager_CallLogServiceCapabilitiesChanged;

            // sdkWrapper is property-injected, so it must be assigned before Init or this line
            // throws a NullReferenceException.
            sdkWrapper.DeviceChangeNotifier.OnDeviceAdded += DeviceChangeNotifier_OnDeviceAdded;
            sdkWrapper.DeviceChangeNotifier.OnDeviceRemoved += DeviceChangeNotifier_OnDeviceRemoved;
            sdkWrapper.DeviceChangeNotifier.OnDefaultDeviceChanged += DeviceChangeNotifier_OnDefaultDeviceChanged;

            var contactManager = ContactManager.GetInstance();
            contactManager.GetContactDoneEvent += ContactManager_GetContactDoneEvent;
            contactManager.OnContactsCollectionChanged += ContactManager_OnContactCollectionChangedEvent;
        }

        /// <summary>
        /// Called from Dispose. It does the reverse of Init_RequestHandlerEvents and then drives
        /// the client shutdown, so onClientShutdownCompleted is raised whether or not a client
        /// exists.
        /// </summary>
        public void Dispose_RequestHandlerEvents()
        {
            var sdkManager = SDKManager.GetInstance();

            // The user is removed while all handlers are still attached.
            if (SDKManager.UserInstance != null)
                sdkManager.RemoveUser(SDKManager.UserInstance);

            sdkManager.UserRegistrationSuccessfulEvent -= SdkManager_UserRegistrationSuccessfulEvent;
            sdkManager.UserRegistrationInProgressEvent -= SdkManager_UserRegistrationInProgressEvent;
            sdkManager.UserUnRegistrationSuccessfulEvent -= SdkManager_UserUnRegistrationSuccessfulEvent;
            sdkManager.RegistrationFailed -= SdkManager_RegistrationFailed;
            sdkManager.AllRegistrationsFailed -= SdkManager_AllRegistrationsFailed;

            var callManager = CallManager.GetInstance();
            callManager.IncomingCallEvent -= CallManager_IncomingCallEvent;
            callManager.CallEndedEvent -= CallManager_CallEndedEvent;
            callManager.CallStartedEvent -= CallManager_CallStartedEvent;
            callManager.CallEstablishedEvent -= CallManager_CallEstablishedEvent;
            callManager.MuteEvent -= CallManager_MuteEvent;
            callManager.CallStateChangedEvent -= CallManager_CallStateChangedEvent;
            callManager.CallCapabilitiesChanged -= CallManager_CapabilitiesChanged;
            callManager.CallServiceCapabilitiesChanged -= CallManager_CallServiceCapabilitiesChanged;

            // Detaching the regular shutdown handler here means this shutdown does not run
            // SdkManager_ClientShutdownCompletedEvent, so no NotLoggedIn update is sent and the
            // instances are not cleared. Only the one-shot handler below runs.
            sdkManager.ClientRestartCompletedEvent -= SdkManager_ClientRestartCompletedEvent;
            sdkManager.ClientShutdownCompletedEvent -= SdkManager_ClientShutdownCompletedEvent;

            var callLogManager = CallLogManager.GetInstance();
            callLogManager.CallLogAdded -= CallLogManager_CallLogAdded;
            callLogManager.CallLogUpdated -= CallLogManager_CallLogUpdated;
            callLogManager.CallLogRemoved -= CallLogManager_CallLogRemoved;
            callLogManager.CallLogLoaded -= CallLogManager_CallLogLoaded;
            callLogManager.CallLogServiceCapabilitiesChanged -= CallLogManager_CallLogServiceCapabilitiesChanged;

            sdkWrapper.DeviceChangeNotifier.OnDeviceAdded -= DeviceChangeNotifier_OnDeviceAdded;
            sdkWrapper.DeviceChangeNotifier.OnDeviceRemoved -= DeviceChangeNotifier_OnDeviceRemoved;
            sdkWrapper.DeviceChangeNotifier.OnDefaultDeviceChanged -= DeviceChangeNotifier_OnDefaultDeviceChanged;

            var contactManager = ContactManager.GetInstance();
            contactManager.GetContactDoneEvent -= ContactManager_GetContactDoneEvent;
            contactManager.OnContactsCollectionChanged -= ContactManager_OnContactCollectionChangedEvent;

            // With no client there is nothing to shut down, so listeners are told at once, with a
            // null sender and null args.
            if (SDKManager.ClientInstance != null)
            {
                // The lambda is declared as null first so it can refer to itself and unsubscribe
                // after its first call. Without that it would stay attached and raise
                // onClientShutdownCompleted again on any later shutdown.
                EventHandler shutdownCompleted = null;
                shutdownCompleted = (s, args) =>
                {
                    sdkManager.ClientShutdownCompletedEvent -= shutdownCompleted;
                    onClientShutdownCompleted?.Invoke(s, args);
                };
                // The handler is subscribed before ShutdownClient so that a completion raised
                // during that call is still caught.
                sdkManager.ClientShutdownCompletedEvent += shutdownCompleted;
                sdkManager.ShutdownClient();
            }
            else
                onClientShutdownCompleted?.Invoke(null, null);
        }

        /// <summary>
        /// Per-user subscriptions, paired with UnregisterEventOnLogout. Does nothing when GetUser
        /// returns null. Availability and unavailability share one handler and one response type,
        /// so that response type alone does not say which of the two happened.
        /// </summary>
        public void RegisterEventOnLogin()
        {
            User user = SDKManager.GetUser();

            if (user != null)
            {
                user.VoiceMessagingService.VoicemailNumberChanged += VoiceMessagingService_VoicemailNumberChanged;
                user.VoiceMessagingService.VoiceMessagingStatusChanged += VoiceMessagingService_VoiceMessagingStatusChanged;
                user.VoiceMessagingService.ServiceAvailable += VoiceMessagingService_ServiceAvailableChanged;
                user.VoiceMessagingService.ServiceUnavailable += VoiceMessagingService_ServiceAvailableChanged;
                user.CallService.CallRemoved += CallService_CallRemoved;
            }
        }

        /// <summary>
        /// Does nothing when GetUser returns null. It detaches only from the User instance that
        /// GetUser returns at the time of the call.
        /// </summary>
        public void UnregisterEventOnLogout()
        {
            User user = SDKManager.GetUser();

            if (user != null)
            {
                user.VoiceMessagingService.VoicemailNumberChanged -= VoiceMessagingService_VoicemailNumberChanged;
                user.VoiceMessagingService.VoiceMessagingStatusChanged -= VoiceMessagingService_VoiceMessagingStatusChanged;
                user.VoiceMessagingService.ServiceAvailable -= VoiceMessagingService_ServiceAvailableChanged;
                user.VoiceMessagingService.ServiceUnavailable -= VoiceMessagingService_ServiceAvailableChanged;
                user.CallService.CallRemoved -= CallService_CallRemoved;
            }
        }

        #endregion Event Registration


        #region Handle Some Incoming Events From SDK

        private void CallService_CallRemoved(object sender, CallEventArgs e)
        {
            // A removed call goes out under the same CallUpdated response type as call state
            // changes.
            DigestEvent(ResponseTypes.CallUpdated, new CallUpdatedEventArgs(AppCall.FromSDK(e.Call)));
        }

        private void VoiceMessagingService_VoicemailNumberChanged(object sender, StringEventArgs e)
        {
            DigestEvent(ResponseTypes.VoicemailNumberChanged, e);
        }

        private void VoiceMessagingService_VoiceMessagingStatusChanged(object sender, VoiceMessagingStatusEventArgs e)
        {
            DigestEvent(ResponseTypes.VoiceMessagingStatusChanged, new VoiceMessagingStatusChangedEventArgs(e.MessageWaiting, e.MessageAccount));
        }

        private void VoiceMessagingService_ServiceAvailableChanged(object sender, EventArgs e)
        {
            DigestEvent(ResponseTypes.VoiceMessagingServiceStatusChanged, e);
        }

        private void CallLogManager_CallLogAdded(object sender, CallLogServiceEventArgs e)
        {
            // The null-conditional leaves callLogs null, not an empty list, when CallLogItems is
            // null. The same applies to the update, remove and load handlers below.
            var callLogs = e.CallLogItems?.Select(AppCallLogItem.FromSDK).ToList();

            DigestEvent(ResponseTypes.CallLogAdd, new CallLogEventArgs(callLogs));
        }

        private void CallLogManager_CallLogUpdated(object sender, CallLogServiceEventArgs e)
        {
            var callLogs = e.CallLogItems?.Select(AppCallLogItem.FromSDK).ToList();

            DigestEvent(ResponseTypes.CallLogUpdate, new CallLogEventArgs(callLogs));
        }

        private void CallLogManager_CallLogRemoved(object sender, CallLogServiceEventArgs e)
        {
            var callLogs = e.CallLogItems?.Select(AppCallLogItem.FromSDK).ToList();

            DigestEvent(ResponseTypes.CallLogRemove, new CallLogEventArgs(callLogs));
        }

        private void CallLogManager_CallLogLoaded(object sender, CallLogServiceEventArgs e)
        {
            var callLogs = e.CallLogItems?.Select(AppCallLogItem.FromSDK).ToList();

            DigestEvent(ResponseTypes.CallLogLoad, new CallLogEventArgs(callLogs));
        }

        /// <summary>
        /// Collapses bursts of device changes into one refresh. Example: a device added at t=0 and
        /// another removed at t=1s. The first delay is cancelled at 1s, the second completes at
        /// 3.5s, and clients get one AudioDevicesChanged.
        /// </summary>
        private void CalcAndSendSpeakerMicChangeEvent()
        {
            deviceChangeDelay?.Cancel();
            deviceChangeDelay = new CancellationTokenSource();

            // OnlyOnRanToCompletion skips the continuation when the delay was cancelled. The
            // continuation itself runs on a thread-pool thread, not on the thread that raised the
            // device event.
            Task.Delay(2500, deviceChangeDelay.Token).ContinueWith(t =>
            {
                // The speaker and microphone lists are refreshed before clients are notified, so
                // the notification follows the refresh.
                SDKManager.GetInstance().GetSpeakerAndMicList();
                DigestEvent(ResponseTypes.AudioDevicesChanged, EventArgs.Empty);
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        private void DeviceChangeNotifier_OnDeviceAdded(object sender, string deviceId)
        {
            logger.LogInfo("On Device Added, Device Id- " + deviceId); CalcAndSendSpeakerMicChangeEvent();
        }

        private void DeviceChangeNotifier_OnDeviceRemoved(object sender, string deviceId)
        {
            logger.LogInfo("On Device Removed, Device Id- " + deviceId); CalcAndSendSpeakerMicChangeEvent();
        }

        private void DeviceChangeNotifier_OnDefaultDeviceChanged(object sender, string deviceId)
        {
            logger.LogInfo("Default Audio device changed, Device Id- " + deviceId); CalcAndSendSpeakerMicChangeEvent();
        }

        private void CallLogManager_CallLogServiceCapabilitiesChanged(object sender, EventArgs e)
        {
            DigestEvent(ResponseTypes.CallLogCapabilitiesChanged, e);
        }

        private void CallManager_CallEndedEvent(object sender, Call call)
        {
            // Only calls flagged as missed are forwarded. Any other ended call sends nothing from
            // this handler.
            if (call != null && call.Missed == true)
            {
                MissCallEventArgs args = new MissCallEventArgs(AppCall.FromSDK(call));
                DigestEvent(ResponseTypes.MissIncomingCall, args);
            }
        }

        private void CallManager_IncomingCallEvent(object sender, EventArgs e)
        {
            // The call is read from CallManager.IncomingCall, not from the event args, so the
            // forwarded call is whatever the manager holds when this runs. Clients are notified
            // before in-process listeners.
            DigestEvent(ResponseTypes.ReceiveIncomingCall, new IncomingCallEventArgs(AppCall.FromSDK(CallManager.GetInstance().IncomingCall)));

            onIncomingCall?.Invoke(sender, e);
        }


        private void CallManager_CallStartedEvent(object sender, EventArgs e)
        {
            onCallStarted?.Invoke(sender, e);
        }

        private void CallManager_CallEstablishedEvent(object sender, EventArgs e)
        {
            onCallEstablished?.Invoke(sender, e);
        }

        private void CallManager_MuteEvent(object sender, EventArgs e)
        {
            // Mute state is read from the user's active call. With no active call, listeners get
            // MuteStatus.Unknown. Nothing is sent to WebSocket clients from this handler.
            Call activeCall = SDKManager.GetUser().CallService.ActiveCall;

            if (activeCall != null)
                onCallMute?.Invoke(sender, activeCall.AudioMuted == true ? MuteStatus.Muted : MuteStatus.Unmuted);
            else
                onCallMute?.Invoke(sender, MuteStatus.Unknown);
        }

        private void CallManager_CallServiceCapabilitiesChanged(object sender, EventArgs e)
        {
            // The sender is cast with 'as', so a sender that is not a CallService reaches FromSDK
            // as null.
            DigestEvent(ResponseTypes.CallServiceCapabilitiesChanged, new CallServiceCapabilitiesChangedEventArgs(AppCallService.FromSDK(sender as CallService)));
        }

        private void CallManager_CapabilitiesChanged(object sender, EventArgs e)
        {
            // Unlike the other call handlers, this passes the raw SDK Call, not an AppCall, and a
            // sender that is not a Call becomes null.
            DigestEvent(ResponseTypes.CallCapabilitiesChanged, new CallCapabilitiesChangedEventArgs(sender as Call));
        }

        private void CallManager_CallStateChangedEvent(object sender, EventArgs e)
        {
            // Clients get the converted call first. In-process listeners then get EventArgs.Empty,
            // not the call.
            CallUpdatedEventArgs args = new CallUpdatedEventArgs(AppCall.FromSDK(sender as Call));

            DigestEvent(ResponseTypes.CallUpdated, args);

            onCallStateChanged?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// After a restart the client is started again. The unregistration path then runs, so
        /// clients see NotLoggedIn and the per-user subscriptions are dropped, before restart
        /// listeners are notified.
        /// </summary>
        private void SdkManager_ClientRestartCompletedEvent(object sender, EventArgs e)
        {
            logger.LogInfo("Client restart 'completed'");

            sdkWrapper.StartClient();

            SdkManager_UserUnRegistrationSuccessfulEvent(sender, e);

            onClientRestartCompleted?.Invoke(sender, e);
        }

        private void SdkManager_ClientShutdownCompletedEvent(object sender, EventArgs e)
        {
            logger.LogInfo("Client shutdown 'completed'");

            // The client and user instances are cleared before the unregistration path runs.
            sdkWrapper.ClearClientAndUserInstance();

            SdkManager_UserUnRegistrationSuccessfulEvent(sender, e);

            onClientShutdownCompleted?.Invoke(sender, e);
        }

        /// <summary>
        /// Also reached from the restart and shutdown completion handlers, so each of those ends
        /// with a NotLoggedIn update.
        /// </summary>
        private void SdkManager_UserUnRegistrationSuccessfulEvent(object sender, EventArgs e)
        {
            UnregisterEventOnLogout();

            DigestEvent(ResponseTypes.LoginStatusUpdate, new LoginStatusEventArgs(LoginStatus.NotLoggedIn));

            onLoginStatusChange?.Invoke(sender, LoginStatus.NotLoggedIn);
        }

        private void SdkManager_UserRegistrationInProgressEvent(object sender, EventArgs e)
        {
            DigestEvent(ResponseTypes.LoginStatusUpdate, new LoginStatusEventArgs(LoginStatus.LoggingIn));

            onLoginStatusChange?.Invoke(sender, LoginStatus.LoggingIn);
        }

        private void SdkManager_UserRegistrationSuccessfulEvent(object sender, EventArgs e)
        {
            // The per-user events are attached before LoggedIn is announced, so they are in place
            // when clients or listeners react to the login.
            RegisterEventOnLogin();

            DigestEvent(ResponseTypes.LoginStatusUpdate, new LoginStatusEventArgs(LoginStatus.LoggedIn));

            onLoginStatusChange?.Invoke(sender, LoginStatus.LoggedIn);
        }

        /// <summary>
        /// Only WebSocket clients learn about Retrying or LoginFailed. onLoginStatusChange is not
        /// raised here.
        /// </summary>
        private void SdkManager_AllRegistrationsFailed(object sender, AllRegistrationsFailureEventArgs e)
        {
            bool shouldRetry = e.WillRetry;

            logger.LogError($"User All registrations 'failed'. WillRetry?: {shouldRetry}");

            if (shouldRetry == true)
                DigestEvent(ResponseTypes.LoginStatusUpdate, new LoginStatusEventArgs(LoginStatus.Retrying));
            else
                DigestEvent(ResponseTypes.LoginStatusUpdate, new LoginStatusEventArgs(LoginStatus.LoginFailed));
        }

        private void SdkManager_RegistrationFailed(object sender, RegistrationFailureEventArgs e)
        {
            logger.LogError($"User registration 'failed', error reason : {e.Error}. HostName: {e.SignalingServer.HostName}");
        }

        private void ContactManager_GetContactDoneEvent(object sender, EventArgs e)
        {
            // Sends the whole ContactManager.ContactList, not just the contacts from this event.
            var contactList = ContactManager.ContactList.Select(AppContact.FromSDK).ToList();
            var contactArgs = new AppContactEventArgs(contactList);

            DigestEvent(ResponseTypes.ContactLoad, contactArgs);
        }


        private void ContactManager_OnContactCollectionChangedEvent(object sender, DataCollectionChangedEventArgs<Contact> e)
        {
            // ContactLoad is the fallback for any change type not listed below. For example,
            // ItemsAdded maps to ContactAdd, and CollectionCleared keeps ContactLoad.
            string responseType = ResponseTypes.ContactLoad;

            switch (e.ChangeType)
            {
                case DataCollectionChangeType.ItemsAdded:
                    responseType = ResponseTypes.ContactAdd;
                    break;
                case DataCollectionChangeType.ItemsUpdated:
                    responseType = ResponseTypes.ContactUpdate;
                    break;
                case DataCollectionChangeType.ItemsDeleted:
                    responseType = ResponseTypes.ContactRemove;
                    break;
                case DataCollectionChangeType.CollectionCleared:
                    responseType = ResponseTypes.ContactLoad;
                    break;
            }

            //Send updated contact collection
            var contactList = new List<AppContact>();

            // With no changed items, such as after a clear, an empty list is sent instead of null.
            if (e.ChangedItems != null)
                contactList = e.ChangedItems.Select(AppContact.FromSDK).ToList();

            var args = new AppContactEventArgs(contactList);

            DigestEvent(responseType, args);
        }


        #region Helper Methods
        /// <summary>
        /// The first outgoing handler whose IsMatchingHandler accepts the type wins, so the order
        /// of OutgoingHandlers decides ties. The handler runs on the thread that raised the SDK
        /// event, and SendToClient blocks on each socket in turn.
        /// </summary>
        private void DigestEvent(string eventType, EventArgs e)
        {
            logger.LogInfo($"Pushing Event to Client: [{eventType}]");

            var handler = OutgoingHandlers.FirstOrDefault(c => c.IsMatchingHandler(eventType));

            if (handler != null)
                handler.HandleEvent(SendToClient, e);
            else
                logger.LogWarning($"No outgoing handler registered for: {eventType}");
        }

        #endregion Helper Methods

        #endregion Handle some Incoming Events From SDK
    }
}
