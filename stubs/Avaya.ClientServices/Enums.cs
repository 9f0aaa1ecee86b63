// Stand-in for the Avaya Client SDK and the Aura servers behind it: the enumerations its callers name.
// Where callers use several names for one meaning, the extra names are aliases with the same value.
namespace Avaya.ClientServices
{
    public enum LogLevel
    {
        Error = 0,
        Warning = 1,
        Info = 2,
        Debug = 3
    }

    public enum CallState
    {
        Idle = 0,
        CS_IDLE = Idle,
        Initiating = 1,
        Alerting = 2,
        Established = 3,
        Connected = Established,
        Held = 4,
        Ended = 5
    }

    public enum CallType
    {
        Unknown = 0,
        DefaultRegisteredService = 1,
        Normal = DefaultRegisteredService,
        Audio = DefaultRegisteredService,
        HttpMeetMe = 2,
        HttpGuestWithAuthorizationToken = 3,
        CALL_TYPE_OUTGOING = 4
    }

    public enum AlertType
    {
        None = 0,
        Ringer = 1
    }

    public enum IncomingVideoStatus
    {
        None = 0,
        IncomingVideo = 1
    }

    public enum VideoMode
    {
        StaticInvalidSelfView = 0
    }

    public enum DtmfTone
    {
        zero = 0,
        one = 1,
        two = 2,
        three = 3,
        four = 4,
        five = 5,
        six = 6,
        seven = 7,
        eight = 8,
        nine = 9,
        star = 10,
        pound = 11,
        A = 12,
        B = 13,
        C = 14,
        D = 15,

        n_0 = zero,
        n_1 = one,
        n_2 = two,
        n_3 = three,
        n_4 = four,
        n_5 = five,
        n_6 = six,
        n_7 = seven,
        n_8 = eight,
        n_9 = nine,
        STAR = star,
        POUND = pound,

        Zero = zero,
        One = one,
        Two = two,
        Three = three,
        Four = four,
        Five = five,
        Six = six,
        Seven = seven,
        Eight = eight,
        Nine = nine,
        Asterisk = star,
        Hash = pound
    }

    public enum AddressDigit
    {
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8,
        Nine = 9,
        Star = 10,
        Pound = 11,
        Plus = 12,

        n_0 = Zero,
        n_1 = One,
        n_2 = Two,
        n_3 = Three,
        n_4 = Four,
        n_5 = Five,
        n_6 = Six,
        n_7 = Seven,
        n_8 = Eight,
        n_9 = Nine,
        STAR = Star,
        POUND = Pound,
        PLUS = Plus
    }

    /// <summary>The SIP response code that denies an incoming call.</summary>
    public enum DenialReason
    {
        Forbidden = 403,
        TemporarilyUnavailable = 480,
        Busy = 486,
        Declined = 603
    }

    public enum TransferStatus
    {
        Successful = 0,
        Failed = 1
    }

    public enum JoinStatus
    {
        Successful = 0,
        Failed = 1
    }

    public enum CapabilityDenialReason
    {
        Unset = 0,
        InvalidState = 1,
        NotSupported = 2,
        InsufficientPermission = 3,
        NotLicensed = 4,
        PendingResponse = 5,
        RejectedByServer = 6,
        All = 7
    }

    public enum MissedCallReason
    {
        Unknown = 0,
        NoAnswer = 1,
        BriefCall = 2,
        CALL_ACCEPTED_ELSEWHERE = 3
    }

    public enum CallLogItemActionType
    {
        Outgoing = 0,
        Incoming = 1,
        Missed = 2,
        Ignored = 3,
        Successful = 4,
        CALL_LOG_MODIFIED = 5
    }

    public enum CallLogItemSourceType
    {
        CALL_LOG_SOURCE_COMMUNICATION_MANAGER = 0,
        MissedCall = 1,
        ServerConference = 2
    }

    public enum CallLogItemReadStatus
    {
        Read = 0,
        Unread = 1
    }

    public enum CallLogAddressSourceType
    {
        Unknown = 0,
        Contact = 1
    }

    public enum CallLogOperationStatus
    {
        Success = 0,
        Failed = 1,
        Failure = Failed,
        Error = Failed,
        UserCanceled = 2
    }

    public enum DataCollectionChangeType
    {
        Added = 0,
        ItemsAdded = Added,
        Deleted = 1,
        ItemsDeleted = Deleted,
        Changed = 2,
        ItemsUpdated = Changed,
        Cleared = 3,
        CollectionCleared = Cleared
    }

    public enum ContactSourceType
    {
        AllDirectories = 0,
        Enterprise = 1
    }

    public enum SearchScopeType
    {
        Enterprise = 0
    }

    public enum SearchSourceType
    {
        AllDirectories = 0
    }

    public enum ContactPhoneNumberType
    {
        Work = 0
    }

    public enum ContactEmailAddressType
    {
        Work = 0
    }

    public enum AccessControlBehavior
    {
        AutomaticallyAllow = 0
    }

    public enum ContactError
    {
        NotAllowed = 0,
        NotFound = 1
    }

    public enum FeatureExceptionReason
    {
        NotRegistered = 0,
        NoActiveCall = 1,
        AlreadyParked = 2,
        NoParkedCall = 3
    }

    public enum RegistrationError
    {
        NoServer = 0,
        AuthenticationFailed = 1
    }

    public enum TransportType
    {
        TCP = 0,
        TLS = 1
    }

    public enum FailbackPolicy
    {
        auto = 0
    }

    public enum SecurityPolicy
    {
        optional = 0
    }
}
