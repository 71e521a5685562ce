/*
 * Tracks the player's guild state on the client and declares the guild operations that subclasses
 * carry out. Sync results arrive through UpdateGuildStatusFromValues, which sets or clears Guild,
 * marks the state known, raises OnGuildValuesUpdated and then calls every registered listener.
 * AttemptThrottledSync decides whether SyncGuild runs, based on that state and the time recorded
 * by UpdateLastSyncTime. The client-side name and invite checks return error keys.
 */
using System;
using System.Collections.Generic;
using Guild = EVVONEX.PELMEVEL.RPG.Guild;
using RPGData = EVVONEX.PELMEVEL.RPG.RPGData;

namespace EVVONEX.Guilds
{
    /// <summary>
    /// The player's guild membership and the guild operations. Guild holds the player's own guild
    /// (null when not in one) once a sync has told; listeners added with
    /// AddInitialGuildStateListener run on every status update, and at once when it is known.
    /// </summary>
    public abstract class GuildManager
    {
        /// <summary>Lower values are higher ranks; NonMember is off the roster.</summary>
        public enum GuildRank
        {
            NonMember = -1,
            GuildLeader = 0,
            Officer = 1,
            Member = 2,
        }

        public const int MaxNameLength = 25;
        public static readonly TimeSpan SyncThrottle = TimeSpan.FromSeconds(60);

        private static GuildManager _instance;
        public static GuildManager Instance
        {
            // Created lazily as an OnlineGuildManager on first read, unless a different manager
            // was assigned first.
            get { return _instance ?? (_instance = new OnlineGuildManager()); }
            set { _instance = value; }
        }

        public Guild Guild { get; private set; }
        public event Action<Dictionary<string, object>> OnGuildValuesUpdated;

        private bool _stateKnown;
        private DateTime _lastSyncTime = DateTime.MinValue;
        private readonly List<Action> _initialStateListeners = new List<Action>();

        /// <summary>
        /// Read through Hammer.Hammer.Session on every access instead of being cached.
        /// </summary>
        protected EVVONEX.Session.RPGSession Session { get { return Hammer.Hammer.Session; } }

        public static GuildRank GuildRankFromInt(int rank_)
        {
            // Clamps out-of-range input: -5 gives NonMember, 7 gives Member, and 1 gives Officer.
            return rank_ < 0 ? GuildRank.NonMember : rank_ > (int)GuildRank.Member ? GuildRank.Member : (GuildRank)rank_;
        }

        public void AddInitialGuildStateListener(Action listener_)
        {
            // The listener stays registered after this immediate call and runs again on each later
            // status update until it is removed.
            _initialStateListeners.Add(listener_);
            if (_stateKnown)
            {
                listener_();
            }
        }

        public void RemoveInitialGuildStateListener(Action listener_)
        {
            _initialStateListeners.Remove(listener_);
        }

        /// <summary>Syncs when the last sync is older than SyncThrottle or the guild asks for it; false when no sync was started.</summary>
        public bool AttemptThrottledSync(Action success, Action<EVVONEX.Session.Error> fail)
        {
            // Skips only when all three hold: the state is known, the last sync was under 60
            // seconds ago, and the guild is not asking. The first call always syncs because
            // _stateKnown starts false. If UpdateLastSyncTime is never called, the gap from
            // DateTime.MinValue always exceeds the throttle.
            if (_stateKnown && DateTime.UtcNow - _lastSyncTime < SyncThrottle && (Guild == null || !Guild.ShouldSyncData))
            {
                return false;
            }
            SyncGuild(success, fail);
            return true;
        }

        protected void UpdateLastSyncTime()
        {
            _lastSyncTime = DateTime.UtcNow;
        }

        /// <summary>Null values mean the player has no guild.</summary>
        protected void UpdateGuildStatusFromValues(Dictionary<string, object> values_)
        {
            if (values_ == null)
            {
                Guild = null;
            }
            else
            {
                if (Guild == null)
                {
                    // An existing Guild object is kept and only its ExternalValues are replaced,
                    // so references to it held elsewhere stay current.
                    Guild = new Guild(RPGData.GetGuildBase(), Hammer.Hammer.Sim);
                }
                Guild.ExternalValues = values_;
            }
            _stateKnown = true;
            OnGuildValuesUpdated?.Invoke(values_);
            // Iterates a copy so that a listener can remove itself or add others during the call.
            foreach (var listener in _initialStateListeners.ToArray())
            {
                listener();
            }
        }

        protected bool ClientGuildNameCheck(string name_, out string error_)
        {
            // Length is measured after trimming, so "  abc  " counts as 3; 25 characters pass and
            // 26 fail. Null or whitespace-only input gives name_empty.
            error_ = string.IsNullOrWhiteSpace(name_) ? "name_empty" : name_.Trim().Length > MaxNameLength ? "name_too_long" : null;
            return error_ == null;
        }

        protected bool ClientGuildInvitesCheck(string player_, out string error_)
        {
            // With no guild only emptiness is checked. The roster lookup uses the trimmed name.
            error_ = string.IsNullOrWhiteSpace(player_) ? "invalid_player"
                : Guild != null && new GuildData(Guild.ExternalValues).HasMember(player_.Trim()) ? "already_member" : null;
            return error_ == null;
        }

        public abstract void Create(Action success, Action<EVVONEX.Session.Error> fail);
        /// <summary>
        /// AttemptThrottledSync hands its callbacks straight to this method. The throttle only
        /// advances when an implementation calls UpdateLastSyncTime.
        /// </summary>
        public abstract void SyncGuild(Action success, Action<EVVONEX.Session.Error> fail);
        public abstract void Quit(Action success, Action<EVVONEX.Session.Error> fail);
        public abstract void ChangeName(string name, Action success, Action<EVVONEX.Session.Error> fail);
        public abstract void ChangeMotto(string motto, Action success, Action<EVVONEX.Session.Error> fail);
        public abstract void ChangeMOTD(string motd, Action success, Action<EVVONEX.Session.Error> fail);
        public abstract void ChangeNation(string nation, Action success, Action<EVVONEX.Session.Error> fail);
        public abstract void ChangeIsOpenInvite(bool isOpen, Action success, Action<EVVONEX.Session.Error> fail);
        public abstract void Join(long guildId, Action success, Action<EVVONEX.Session.Error> fail);
        public abstract void Search(Dictionary<string, string> criteria, Action<List<GuildData>> success, Action<EVVONEX.Session.Error> fail);
        public abstract void FetchGuild(long guildId, Action<GuildData> success, Action<EVVONEX.Session.Error> fail);
        public abstract void SetMemberRank(long bfid, int rank, Action success, Action<EVVONEX.Session.Error> fail);
        public abstract void KickMember(long bfid, Action success, Action<EVVONEX.Session.Error> fail);
        public abstract void AcceptGuildInvite(EVVONEX.PELMEVEL.Mail.MailMessage msg, Action success, Action<EVVONEX.Session.Error> fail);
        public abstract void InviteToGuild(string playerInvited, Action success, Action<EVVONEX.Session.Error> fail);
        public abstract void RemoveFromPendingInvite(long bfid, Action success, Action<EVVONEX.Session.Error> fail);
    }
}
