// Stand-in for Facepunch.Steamworks: SteamClient (not owned unless a test says so), ids, Result, Friend, SteamFriends (the friends a test names), SteamUtils, SteamRemoteStorage.
using System;
using System.Collections.Concurrent;

namespace Steamworks
{
    /// <summary>
    /// Imitates the Steam client in memory: Init succeeds only when StandInOwned is set, and events
    /// that other stubs queue through Post run only when RunCallbacks is called.
    /// </summary>
    public enum Result
    {
        None = 0,
        OK = 1,
        Fail = 2,
        NoConnection = 3,
        InvalidPassword = 5,
        LoggedInElsewhere = 6,
        InvalidProtocolVer = 7,
        InvalidParam = 8,
        FileNotFound = 9,
        Busy = 10,
        InvalidState = 11,
        InvalidName = 12,
        InvalidEmail = 13,
        DuplicateName = 14,
        AccessDenied = 15,
        Timeout = 16,
        Banned = 17,
        AccountNotFound = 18,
        InvalidSteamID = 19,
        ServiceUnavailable = 20,
        NotLoggedOn = 21,
        Pending = 22,
        EncryptionFailure = 23,
        InsufficientPrivilege = 24,
        LimitExceeded = 25,
        Revoked = 26,
        Expired = 27,
        AlreadyRedeemed = 28,
        DuplicateRequest = 29,
        AlreadyOwned = 30,
        IPNotFound = 31,
        PersistFailed = 32,
        LockingFailed = 33,
        LogonSessionReplaced = 34,
        ConnectFailed = 35,
        HandshakeFailed = 36,
        IOFailure = 37,
        RemoteDisconnect = 38
    }

    public enum LeaderboardSort
    {
        None = 0,
        Ascending = 1,
        Descending = 2
    }

    public enum LeaderboardDisplay
    {
        None = 0,
        Numeric = 1,
        TimeSeconds = 2,
        TimeMilliSeconds = 3
    }

    public partial struct SteamId : IEquatable<SteamId>
    {
        public ulong Value;

        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };

        public static implicit operator ulong(SteamId value) => value.Value;

        public bool Equals(SteamId other) => Value == other.Value;

        public override bool Equals(object obj) => obj is SteamId other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();
    }

    public partial struct AppId : IEquatable<AppId>
    {
        public uint Value;

        public static implicit operator AppId(uint value) => new AppId { Value = value };

        public bool Equals(AppId other) => Value == other.Value;

        public override bool Equals(object obj) => obj is AppId other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();
    }

    public partial struct Friend
    {
        public SteamId Id;

        public Friend(SteamId steamid)
        {
            Id = steamid;
        }

        public bool IsMe => SteamClient.IsValid && Id.Value == SteamClient.SteamId.Value;

        /// <summary>
        /// Other users are always "[unknown]" in this stub, unlike the library, which gives their
        /// Steam persona name.
        /// </summary>
        public string Name => IsMe ? SteamClient.Name : "[unknown]";

        public override string ToString() => $"{Name} ({Id})";
    }

    public static partial class SteamClient
    {
        private static bool initialized;
        private static uint appId;
        private static readonly ConcurrentQueue<Action> pendingCallbacks = new ConcurrentQueue<Action>();

        public static bool StandInOwned { get; set; }

        public static string StandInName { get; set; } = "Player";

        public static SteamId StandInSteamId { get; set; } = 76561197960265729ul;

        public static bool IsValid => initialized;

        public static bool IsLoggedOn => initialized;

        public static string Name => initialized ? StandInName : null;

        public static SteamId SteamId => initialized ? StandInSteamId : default;

        public static AppId AppId => initialized ? appId : 0u;

        /// <summary>
        /// asyncCallbacks is ignored, so posted callbacks run only from RunCallbacks, whereas
        /// Facepunch.Steamworks pumps them itself when it is true.
        /// </summary>
        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            if (initialized)
            {
                throw new Exception("Calling SteamClient.Init but is already initialized");
            }

            if (!StandInOwned)
            {
                throw new Exception("SteamApi_Init returned false. Steam isn't running, couldn't find Steam, App ID is ureleased, Don't own App ID.");
            }

            appId = appid;
            initialized = true;
        }

        public static bool RestartAppIfNecessary(uint appid)
        {
            // Always false in this stub; the library returns true when the game must be relaunched
            // through Steam.
            return false;
        }

        public static void RunCallbacks()
        {
            if (!initialized)
            {
                return;
            }

            while (pendingCallbacks.TryDequeue(out var callback))
            {
                callback();
            }
        }

        public static void Shutdown()
        {
            initialized = false;
            while (pendingCallbacks.TryDequeue(out _))
            {
            }
        }

        public static void StandInReset()
        {
            Shutdown();
            StandInOwned = false;
            SteamUserStats.StandInReset();
            SteamUGC.StandInReset();
            SteamFriends.StandInFriends.Clear();
        }

        internal static void Post(Action callback)
        {
            if (initialized && callback != null)
            {
                pendingCallbacks.Enqueue(callback);
            }
        }
    }

    public static partial class SteamFriends
    {
        public static event Action<bool> OnGameOverlayActivated;

        /// <summary>
        /// The players whose leaderboard entries a friends' board holds besides the player's own.
        /// </summary>
        public static System.Collections.Generic.HashSet<ulong> StandInFriends { get; } = new System.Collections.Generic.HashSet<ulong>();

        public static void OpenUserOverlay(SteamId id, string type)
        {
        }

        public static void OpenWebOverlay(string url, bool modal = false)
        {
        }
    }

    public static partial class SteamUtils
    {
        public static bool IsOverlayEnabled => false;
    }

    public static partial class SteamRemoteStorage
    {
        public static int QuotaBytes => 0;

        public static int QuotaUsedBytes => 0;
    }
}
