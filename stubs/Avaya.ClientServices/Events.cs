// Stand-in for the Avaya Client SDK and the Aura servers behind it: event arguments, exceptions,
// capabilities, and the helper that raises events and completion callbacks in order.
using System;
using System.Collections.Generic;
using Avaya.ClientServices.Media;

namespace Avaya.ClientServices
{
    public class LogMessageEventArgs : EventArgs
    {
        public LogMessageEventArgs(LogLevel level, string tag, string message)
        {
            Level = level;
            Tag = tag;
            Message = message;
        }

        public LogLevel Level { get; }
        public string Tag { get; }
        public string Message { get; }
    }

    public class StringEventArgs : EventArgs
    {
        public StringEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class BooleanEventArg : EventArgs
    {
        internal BooleanEventArg(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class RegistrationFailureEventArgs : EventArgs
    {
        internal RegistrationFailureEventArgs(SignalingServer signalingServer, RegistrationError error)
        {
            SignalingServer = signalingServer;
            Error = error;
        }

        public SignalingServer SignalingServer { get; }
        public RegistrationError Error { get; }
    }

    public class AllRegistrationsFailureEventArgs : EventArgs
    {
        public AllRegistrationsFailureEventArgs(bool willRetry)
        {
            WillRetry = willRetry;
        }

        public bool WillRetry { get; }
    }

    public class CallEventArgs : EventArgs
    {
        internal CallEventArgs(Call call)
        {
            Call = call;
        }

        public Call Call { get; }
    }

    public class RemoteAlertingEventArgs : EventArgs
    {
    }

    public class RemoteAddressChangedEventArgs : EventArgs
    {
    }

    public class CallEndedEventArgs : EventArgs
    {
    }

    public class CallFailureEventArgs : EventArgs
    {
    }

    public class AudioMuteStatusChangedEventArgs : EventArgs
    {
    }

    public class VideoChannelsEventArgs : EventArgs
    {
        internal VideoChannelsEventArgs(List<VideoChannel> videoChannels)
        {
            VideoChannels = videoChannels;
        }

        public List<VideoChannel> VideoChannels { get; }
    }

    public class VideoChannelEventArgs : EventArgs
    {
    }

    public class AllowedVideoDirectionChangedEventArgs : EventArgs
    {
        public string VideoDirection { get; internal set; }
    }

    public class DataCollectionChangedEventArgs<T> : EventArgs
    {
        internal DataCollectionChangedEventArgs(DataCollectionChangeType changeType, List<T> changedItems)
        {
            ChangeType = changeType;
            ChangedItems = changedItems;
        }

        public DataCollectionChangeType ChangeType { get; }
        public List<T> ChangedItems { get; }
    }

    public class DataRetrievalEventArgs<T> : EventArgs
    {
    }

    public class ExtensionToggleFeatureEventArgs : EventArgs
    {
    }

    public class VoiceMessagingStatusEventArgs : EventArgs
    {
        internal VoiceMessagingStatusEventArgs(bool messageWaiting, string messageAccount)
        {
            MessageWaiting = messageWaiting;
            MessageAccount = messageAccount;
        }

        public bool MessageWaiting { get; }
        public string MessageAccount { get; }
    }

    public class CallFailureException : Exception
    {
        public CallFailureException()
        {
        }

        internal CallFailureException(string message) : base(message)
        {
        }
    }

    public class FeatureException : Exception
    {
        public FeatureException(FeatureExceptionReason reason, string message) : base(message)
        {
            Reason = reason;
        }

        public FeatureExceptionReason Reason { get; }
    }

    public class UserCreatedException : Exception
    {
        internal UserCreatedException(string message) : base(message)
        {
        }
    }

    public class Capability
    {
        internal Capability(bool allowed, CapabilityDenialReason denialReason)
        {
            Allowed = allowed;
            DenialReason = allowed ? CapabilityDenialReason.Unset : denialReason;
        }

        public bool Allowed { get; }
        public CapabilityDenialReason DenialReason { get; }

        internal static Capability Allow() => new Capability(true, CapabilityDenialReason.Unset);

        internal static Capability Deny(CapabilityDenialReason reason) => new Capability(false, reason);

        /// <summary>Allowed when the state permits it, else denied as not possible in this state.</summary>
        internal static Capability When(bool allowed) => new Capability(allowed, CapabilityDenialReason.InvalidState);

        internal static Capability NotSupported() => new Capability(false, CapabilityDenialReason.NotSupported);
    }

    /// <summary>
    /// Raises events and completion callbacks on the calling thread, after the shared state is updated and
    /// its lock released. Work that the server does "later" (registration) is held while any event or callback
    /// of this library is running on the thread and runs right after the outermost one returns, so that
    /// the caller's handlers finish first, as they would with a real server round trip.
    /// </summary>
    internal sealed class Notifier
    {
        [ThreadStatic]
        private static int depth;

        [ThreadStatic]
        private static Queue<Action> deferred;

        private readonly List<Action> pending = new List<Action>();

        /// <summary>Queues a raise; it runs when Raise() is called.</summary>
        public void Add(Action action)
        {
            pending.Add(action);
        }

        /// <summary>Runs the queued raises in order.</summary>
        public void Raise()
        {
            foreach (Action action in pending.ToArray())
            {
                Run(action);
            }
            pending.Clear();
        }

        /// <summary>Runs one event or callback.</summary>
        public static void Run(Action action)
        {
            depth++;
            try
            {
                action();
            }
            finally
            {
                depth--;
            }
            if (depth == 0)
            {
                Drain();
            }
        }

        /// <summary>Runs the action now, or right after the event or callback being raised on this thread returns.</summary>
        public static void Later(Action action)
        {
            if (depth == 0)
            {
                Run(action);
                return;
            }
            deferred = deferred ?? new Queue<Action>();
            deferred.Enqueue(action);
        }

        private static void Drain()
        {
            while (deferred != null && deferred.Count > 0)
            {
                Run(deferred.Dequeue());
            }
        }
    }
}
