/*
 * Represents one in-game mail item and its sender. LoadFromJson and LoadFromDictionary build it
 * from a parsed JSON object: they check the required keys, convert times and the recipient id, and
 * keep the whole source dictionary as Payload. Format is then called with a script context and
 * rewrites Subject, Body and the sender according to the mail type. It draws on localized strings,
 * dialog scripts and, for guild tournament mail, a ProtoGuildTournament found through the
 * payload's id. MailMessage and UserInfo both hand only non-default members to the
 * IBFMemberSerializer, read them back by member name, and expose their fields to scripts under
 * lowercase keys. Format and IsFromAdmin dereference From, and several Format branches read
 * Payload, so they expect an object produced by LoadFromDictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Json = MiniJSON.Json;

namespace EVVONEX.PELMEVEL.Mail
{
    public class MailMessage : IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// Static cache shared by every instance: it is filled once, from the runtime type of the
        /// first instance that reads ScriptMethod_GetGuildTournament, and then reused.
        /// </summary>
        private static MethodInfo _ScriptMethod_GetGuildTournament_info_;
        /// <summary>
        /// Per-instance script wrapper bound to this object, created lazily on first script access
        /// so mail that is never inspected by scripts does not build one.
        /// </summary>
        private ScriptFunction _ScriptMethod_GetGuildTournament;

        /// <summary>
        /// The Type values this class knows. IsReservedType tests exactly these fifteen strings,
        /// and Format switches on most of them.
        /// </summary>
        public const string EffectType = "effect";
        public const string SocialUseType = "social_use";
        public const string WelcomeType = "welcome";
        
        /// <summary>
        /// Besides being a Type value, this string is also the key LoadFromDictionary reads the
        /// message body from.
        /// </summary>
        public const string MessageType = "msg";
        public const string MessageFriendType = "msg_friend";
        public const string MessageGuildMemberType = "msg_guild_member";
        public const string MessageGuildType = "msg_guild";
        public const string AdminType = "admin";
        public const string InviteType = "inv";
        public const string GuildInviteType = "guild_invite";
        public const string GuildKickType = "guild_kick";
        public const string GuildTournamentType = "guild_tournament";
        public const string AcceptedType = "acc";
        public const string PurchaseIncentiveType = "incentive";
        public const string GemSubReminderType = "gem_sub_reminder";


        public string ID;
        public string Type;
        public UserInfo From;
        /// <summary>
        /// Recipient id. LoadFromDictionary accepts it as a JSON integer or as a numeric string.
        /// </summary>
        public long To;
        public DateTime Sent;
        public DateTime Expires;
        public string Subject;
        public string Body;
        public bool Read;
        /// <summary>
        /// Gift entries copied into a new list at load time; the dictionaries inside the list are
        /// the same objects as in the source data.
        /// </summary>
        public List<Dictionary<string, object>> Gifts;
        /// <summary>
        /// The complete dictionary the mail was loaded from, including keys already copied into the
        /// typed fields. Format and the guild tournament lookups read type-specific extras from it.
        /// </summary>
        public Dictionary<string, object> Payload;

        #region IBFSerializable

        /// <summary>
        /// Always 0; Deserialize takes version_ but does not branch on it.
        /// </summary>
        public byte VERSION
        {
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        /// <summary>
        /// Skips every member still at its default (null reference, 0, default DateTime, false), so
        /// those members are absent from the output. Because a fresh instance starts with the same
        /// defaults, a round trip still restores identical values.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            if (this.ID != null)
            {
                serializer_.SerializeMember(nameof(ID), this.ID, null, false);
            }

            if (this.Type != null)
            {
                serializer_.SerializeMember(nameof(Type), this.Type, null, false);
            }

            if (this.From != null)
            {
                serializer_.SerializeMember(nameof(From), this.From, null, false);
            }

            if (this.To != 0L)
            {
                serializer_.SerializeMember(nameof(To), (object) this.To, null, false);
            }

            if (this.Sent != default(DateTime))
            {
                serializer_.SerializeMember(nameof(Sent), (object) this.Sent, null, false);
            }

            if (this.Expires != default(DateTime))
            {
                serializer_.SerializeMember(nameof(Expires), (object) this.Expires, null, false);
            }

            if (this.Subject != null)
            {
                serializer_.SerializeMember(nameof(Subject), this.Subject, null, false);
            }

            if (this.Body != null)
            {
                serializer_.SerializeMember(nameof(Body), this.Body, null, false);
            }

            if (this.Read)
            {
                serializer_.SerializeMember(nameof(Read), (object) this.Read, null, false);
            }

            if (this.Gifts != null)
            {
                serializer_.SerializeMember(nameof(Gifts), this.Gifts, null, false);
            }

            if (this.Payload != null)
            {
                serializer_.SerializeMember(nameof(Payload), this.Payload, null, false);
            }

            return;
        }

        /// <summary>
        /// Member names that match no case are ignored, so unknown or extra members in stored data
        /// do not fail. The direct casts throw InvalidCastException if the stored value has another
        /// type; To instead goes through Convert.ToInt64, which also accepts other numeric types
        /// such as a boxed int.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case nameof(ID):
                    this.ID = (string) value_;
                    break;
                case nameof(Type):
                    this.Type = (string) value_;
                    break;
                case nameof(From):
                    this.From = (UserInfo) value_;
                    break;
                case nameof(To):
                    this.To = Convert.ToInt64(value_);
                    break;
                case nameof(Sent):
                    this.Sent = (DateTime) value_;
                    break;
                case nameof(Expires):
                    this.Expires = (DateTime) value_;
                    break;
                case nameof(Subject):
                    this.Subject = (string) value_;
                    break;
                case nameof(Body):
                    this.Body = (string) value_;
                    break;
                case nameof(Read):
                    this.Read = (bool) value_;
                    break;
                case nameof(Gifts):
                    this.Gifts = (List<Dictionary<string, object>>) value_;
                    break;
                case nameof(Payload):
                    this.Payload = (Dictionary<string, object>) value_;
                    break;
            }
        }

        public virtual void PostObjectDeserialize()
        {
            return;
        }

        public virtual void PreObjectSerialize()
        {
            return;
        }

        public virtual bool MemberDeserializationError(string member_, Exception exception_)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Lazily resolves the public GetGuildTournament(IScriptInspectable) method by reflection
        /// and wraps it as a ScriptFunction, so scripts can call it through the
        /// "get_guild_tournament" key.
        /// </summary>
        private ScriptFunction ScriptMethod_GetGuildTournament
        {
            get
            {
                // The Func<IScriptInspectable, ProtoGuildTournament> type argument selects the
                // overload whose signature matches GetGuildTournament. The ?? keeps the reflection
                // lookup to a single run for all instances.
                _ScriptMethod_GetGuildTournament_info_ = _ScriptMethod_GetGuildTournament_info_ ??
                    MemberReferenceExtensions.GetMethod<Func<IScriptInspectable, ProtoGuildTournament>>(
                        this.GetType(), "GetGuildTournament",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                // Bound to this instance, so calls made from script act on this mail's Type and
                // Payload.
                _ScriptMethod_GetGuildTournament = _ScriptMethod_GetGuildTournament ??
                    ScriptFunction.Create(this, _ScriptMethod_GetGuildTournament_info_, false, false);
                return _ScriptMethod_GetGuildTournament;
            }
        }

        /// <summary>
        /// The key is turned into a string by interpolation, so any key whose text matches works,
        /// not only string keys. A null key matches no case and is reported as "&lt;null&gt;". An
        /// unknown key throws ArgumentException; ScriptTryGet is the non-throwing form.
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch ((((object) key_) == null) ? null : $"{key_}")
            {
                case "body":
                    return this.Body;
                case "expires":
                    return this.Expires;
                case "from":
                    return this.From;
                case "get_guild_tournament":
                    return this.ScriptMethod_GetGuildTournament;
                case "gifts":
                    return this.Gifts;
                case "id":
                    return this.ID;
                case "payload":
                    return this.Payload;
                case "read":
                    return this.Read;
                case "sent":
                    return this.Sent;
                case "subject":
                    return this.Subject;
                case "to":
                    return this.To;
                case "type":
                    return this.Type;
            }

            throw new ArgumentException((((object) key_) == null) ? "<null>" : $"{key_}");
        }

        /// <summary>
        /// Reports true for exactly the keys ScriptGet serves, whether or not the field currently
        /// holds a value; for example "subject" is true even while Subject is null.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            switch ((((object) key_) == null) ? null : $"{key_}")
            {
                case "body":
                    return true;
                case "expires":
                    return true;
                case "from":
                    return true;
                case "get_guild_tournament":
                    return true;
                case "gifts":
                    return true;
                case "id":
                    return true;
                case "payload":
                    return true;
                case "read":
                    return true;
                case "sent":
                    return true;
                case "subject":
                    return true;
                case "to":
                    return true;
                case "type":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same key table as ScriptGet, but an unknown or null key yields false with result_ set to
        /// null instead of throwing.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch ((((object) key_) == null) ? null : $"{key_}")
            {
                case "body":
                    result_ = this.Body;
                    return true;
                case "expires":
                    result_ = this.Expires;
                    return true;
                case "from":
                    result_ = this.From;
                    return true;
                case "get_guild_tournament":
                    result_ = this.ScriptMethod_GetGuildTournament;
                    return true;
                case "gifts":
                    result_ = this.Gifts;
                    return true;
                case "id":
                    result_ = this.ID;
                    return true;
                case "payload":
                    result_ = this.Payload;
                    return true;
                case "read":
                    result_ = this.Read;
                    return true;
                case "sent":
                    result_ = this.Sent;
                    return true;
                case "subject":
                    result_ = this.Subject;
                    return true;
                case "to":
                    result_ = this.To;
                    return true;
                case "type":
                    result_ = this.Type;
                    return true;
            }

            result_ = null;
            return false;
        }

        /// <summary>
        /// Plain case-sensitive string equality, so "Admin" is not reserved, and a null type_
        /// matches none of the constants and returns false.
        /// </summary>
        public static bool IsReservedType(string type_)
        {
            return (type_ == EffectType) ||
                   (type_ == SocialUseType) ||
                   (type_ == WelcomeType) ||
                   (type_ == MessageType) ||
                   (type_ == MessageFriendType) ||
                   (type_ == MessageGuildMemberType) ||
                   (type_ == MessageGuildType) ||
                   (type_ == AdminType) ||
                   (type_ == InviteType) ||
                   (type_ == GuildInviteType) ||
                   (type_ == GuildKickType) ||
                   (type_ == GuildTournamentType) ||
                   (type_ == AcceptedType) ||
                   (type_ == PurchaseIncentiveType) ||
                   (type_ == GemSubReminderType);
        }

        /// <summary>
        /// A sender BFID of 0 marks administrator mail. This requires From to be set, which
        /// LoadFromDictionary guarantees.
        /// </summary>
        public bool IsFromAdmin()
        {
            return this.From.BFID == 0;
        }

        /// <summary>
        /// Compares other against this rather than the reverse, so ascending sorts put the newest
        /// mail first. For example, if this was sent at 10:00 and other at 11:00, the result is
        /// positive and this sorts after other. A null other compares as equal.
        /// </summary>
        public int CompareTo(MailMessage other)
        {
            int compare = 0;

            if (other != null)
            {
                compare = other.Sent.CompareTo(this.Sent);
            }

            return compare;
        }

        /// <summary>
        /// Anything that does not parse to a JSON object, such as an array, a number or malformed
        /// text, becomes null through the 'as' cast and is rejected before LoadFromDictionary runs.
        /// </summary>
        public static MailMessage LoadFromJson(string json_)
        {
            var parsed = Json.Deserialize(json_) as Dictionary<string, object>;
            if (parsed == null)
            {
                throw new InvalidOperationException("string is not valid json object");
            }

            return LoadFromDictionary(parsed);
        }

        /// <summary>
        /// Required keys are msgid, type, sent, to and from; missing or wrongly typed required
        /// values throw InvalidOperationException and no mail is returned. Optional keys (expires,
        /// read, sub, msg, gifts) are taken only when present with the expected type, and are
        /// otherwise left at their defaults.
        /// </summary>
        public static MailMessage LoadFromDictionary(Dictionary<string, object> data_)
        {
            if (data_ == null)
            {
                throw new ArgumentNullException(nameof(data_));
            }

            var mail = new MailMessage();
            object value;

            //ID data_
            if (!data_.TryGetValue("msgid", out value) || ((mail.ID = value as string) == null))
            {
                throw new InvalidOperationException("missing or invalid parameter 'msgid'");
            }

            //Type data_
            if (!data_.TryGetValue("type", out value) || ((mail.Type = value as string) == null))
            {
                throw new InvalidOperationException("missing or invalid parameter 'type'");
            }

            //Sent data_
            if (!data_.TryGetValue("sent", out value) || !(value is long))
            {
                throw new InvalidOperationException("missing or invalid parameter 'sent'");
            }

            // Interprets the value as milliseconds since the Unix epoch; for example 1000 becomes
            // one second after the epoch.
            mail.Sent = ((long) value).FromMillisecondsSinceUnixEpoch();

            //Expires data_
            if (data_.TryGetValue("expires", out value) && (value is long))
            {
                mail.Expires = ((long) value).FromMillisecondsSinceUnixEpoch();
            }

            //Read data_
            if (data_.TryGetValue("read", out value) && (value is bool))
            {
                mail.Read = (bool) value;
            }

            //Subject data_
            if (data_.TryGetValue("sub",
                    out value) /*Sub is optional, mail contents can all go in the message body if they so choose*/)
            {
                string subject;
                if ((subject = value as string) != null)
                {
                    mail.Subject = subject;
                }
            }

            // Reads the body from the "msg" key, through the MessageType constant.
            if (data_.TryGetValue(MailMessage.MessageType,
                out value) /*Message is optional, mail contents can all go in the subj if they so choose*/)
            {
                string body;
                if ((body = value as string) != null)
                {
                    mail.Body = body;
                }
            }

            //To data_ (userize id)
            if (!data_.TryGetValue("to", out value))
            {
                throw new InvalidOperationException("missing parameter 'to'");
            }
            else if (value is long)
            {
                mail.To = (long) value;
            }
            else if (value is string)
            {
                mail.To = Int64.Parse((string) value);
            }
            else
            {
                throw new InvalidOperationException($"invalid type of parameter 'to':{value.GetType().Name}");
            }

            //From data_
            value = data_.GetOrDefaultAs<Dictionary<string, object>>("from");
            if (value == null)
            {
                throw new InvalidOperationException("missing or invalid parameter 'from'");
            }

            mail.From = UserInfo.LoadFromDictionary((Dictionary<string, object>) value);

            //Gifts data_
            value = data_.GetOrDefaultAs<List<Dictionary<string, object>>>("gifts");
            if (value != null)
            {
                // Copies the list so that later changes to the mail's list do not alter the source
                // list.
                mail.Gifts = new List<Dictionary<string, object>>((List<Dictionary<string, object>>) value);
            }

            //all other stuff
            mail.Payload = data_;

            return mail;
        }

        /// <summary>
        /// Returns an empty list instead of null when this is not guild tournament mail or no
        /// tournament could be resolved, so callers can iterate the result directly.
        /// </summary>
        public List<Dictionary<string, object>> GetGuildTournamentLoot(IScriptInspectable context)
        {
            var state = GetGuildTournament(context);
            if (state == null)
            {
                return new List<Dictionary<string, object>>();
            }

            return state.GetRewards(context, this.Payload);
        }

        /// <summary>
        /// Returns null for any mail whose Type is not guild_tournament. Otherwise the payload's
        /// "id" entry selects a loaded PvP guild tournament, with an empty string requested as the
        /// default when the entry is absent.
        /// </summary>
        public ProtoGuildTournament GetGuildTournament(IScriptInspectable context)
        {
            if (this.Type != MailMessage.GuildTournamentType)
            {
                return null;
            }

            string id;

            this.Payload.GetOrDefault("id", string.Empty).TryCastToType(out id);

            var entry = RPGData.LoadedData.PvpGuildTournaments.GetOrDefault(id);
            // When the lookup yields nothing, the guild_base script's
            // get_fallback_guild_tournament is asked to produce one from the context and payload.
            // Its result may still be null, which GetGuildTournamentLoot and Format both handle.
            if (entry == null)
            {
                entry = RPGData.LoadedData.Guilds["guild_base"].Values.ScriptInvoke<ProtoGuildTournament>(
                    "get_fallback_guild_tournament",
                    context,
                    this.Payload);
            }

            return entry;
        }

        /// <summary>
        /// The decision is made entirely by the context's should_process_mail script, which
        /// receives this mail.
        /// </summary>
        public bool ShouldProcess(IScriptInspectable context_)
        {
            return context_.ScriptInvoke<bool>("should_process_mail", this);
        }

        /// <summary>
        /// Mutates this mail in place. When a dialog named "mail_&lt;Type&gt;_popup" exists (for
        /// example "mail_admin_popup"), its header_subject script sets the subject first, and a
        /// null result keeps the previous subject. The type switch below runs afterwards, so many
        /// branches overwrite that subject again; only the admin and default branches keep it.
        /// </summary>
        public void Format(IScriptInspectable context)
        {
            var protoDialog =
                RPGData.LoadedData.Dialogs.GetOrDefault<string, ProtoDialog>("mail_" + this.Type + "_popup");
            if (protoDialog != null)
            {
                this.Subject =
                    protoDialog.Values.ScriptInvoke<string>("header_subject", context, this) ?? this.Subject;
            }

            switch (this.Type)
            {
                case MailMessage.GuildTournamentType :
                {
                    // Subject, body and sender icon come from the resolved tournament. When none
                    // resolves, localized error texts are used and the sender falls back to the
                    // admin icon.
                    var state = GetGuildTournament(context);
                    if (state != null)
                    {
                        this.Subject = state.GetMailMessageSubject(context, this.Payload);
                        this.Body = state.GetMailMessageBody(context, this.Payload);
                        SetSystemSender(state.Icon);
                    }
                    else
                    {
                        this.Subject = RPGData.LocString("tournament_rewards_err_subject");
                        this.Body = RPGData.LocString("tournament_rewards_err_body");
                        SetSystemSender(null);
                    }

                    break;
                }
                case MailMessage.WelcomeType:
                    this.Subject = RPGData.LocString("welcome_mail_subject").Format();
                    this.Body = RPGData.LocString("welcome_mail_body").Format();
                    SetSystemSender();
                    break;
                
                // The body is chosen by the number of friend names in the payload. With more than
                // three names, the first two are shown along with the count of the others; for
                // example, five names pass friends[0], friends[1] and 3. With exactly three names,
                // only two are passed. A non-null empty list falls through to the use-count texts,
                // while a null list takes the single-use text whatever the count.
                case MailMessage.SocialUseType:

                    int uses = 0;
                    this.Payload.GetOrDefault("uses").TryCastToType(out uses);

                    List<string> friends;
                    this.Payload.GetOrDefault("friend_names").TryCastToType(out friends);

                    this.Subject = RPGData.LocString("social_use_subject").Format();

                    if (friends == null)
                    {
                            this.Body = RPGData.LocStringFormat("social_use_1_use_but_no_current_friends", uses);
                    }
                    else if (friends.Count > 3)
                    {
                        this.Body = RPGData.LocStringFormat("social_use_more_than_3_friends_used_you",
                            friends[0], friends[1],
                            friends.Count - 2);
                    }
                    else if (friends.Count == 3)
                    {
                        this.Body = RPGData.LocStringFormat("social_use_3_friends_used_you",
                            friends[0], friends[1]);
                    }
                    else if (friends.Count == 2)
                    {
                        this.Body = RPGData.LocStringFormat("social_use_2_friends_used_you", 
                            friends[0], friends[1]);
                    } 
                    else if (friends.Count == 1)
                    {
                        this.Body = RPGData.LocStringFormat("social_use_1_friend_used_you",
                            friends[0]);
                    }
                    else if(uses >= 2)
                    {
                        this.Body = RPGData.LocStringFormat("social_use_2_or_more_uses_but_no_current_friends", uses);
                    }
                    else
                    {
                        this.Body = RPGData.LocStringFormat("social_use_1_use_but_no_current_friends", uses);
                    }
                    
                    // Overwrites the loaded sender's name and icon, so the mail appears to come
                    // from a fixed character rather than the actual BFID.
                    this.From.User = RPGData.LocString("thalia").Format();
                    this.From.Icon = "thalia";

                    break;

                case MailMessage.EffectType:

                    // Subject and body come straight from the payload, with empty strings when
                    // absent.
                    this.Subject = this.Payload.GetOrDefaultAs<string>("subject", string.Empty);
                    this.Body = this.Payload.GetOrDefaultAs<string>("body", string.Empty);

                    // Payload is the loaded dictionary, whose "from" entry LoadFromDictionary
                    // already required to be a dictionary, so this lookup is non-null for loaded
                    // mail. Missing user or icon inside it fall back to the fixed character.
                    var from = this.Payload.GetOrDefaultAs<Dictionary<string, object>>("from");

                    this.From.User = from.GetOrDefaultAs("user", RPGData.LocString("thalia").Format());
                    this.From.Icon = from.GetOrDefaultAs("icon", "thalia");

                    break;

                case MailMessage.InviteType:
                    this.Subject = RPGData.LocString("friend_invite_mail_subject").Format();
                    // The sender's name is inserted into the body text; From.User was filled by
                    // UserInfo.LoadFromDictionary.
                    this.Body = RPGData.LocString("friend_invite_mail_body").Format(this.From.User);
                    break;

                case MailMessage.GuildInviteType:
                {
                    this.Subject = RPGData
                        .LocStringFormat("guild_invite_mail_title",
                            this.Payload.GetOrDefaultAs<string>("name"));

                    Dictionary<string, object> guild;
                    // The inviting name is read from the raw payload's "from" entry, which for
                    // loaded mail is the same data From was built from.
                    guild = this.Payload.GetOrDefaultAs<Dictionary<string, object>>("from");

                    this.Body = RPGData.LocStringFormat("guild_invite_mail_body",
                        this.Payload.GetOrDefaultAs<string>("name"), guild.GetOrDefaultAs<string>("user"));
                    break;
                }

                case MailMessage.GuildKickType:
                {
                    string guild_name = this.Payload.GetOrDefaultAs<string>("name");
                    this.Subject = RPGData.LocStringFormat("guild_kick_mail_title", guild_name);
                    this.Body = RPGData.LocStringFormat("guild_kick_mail_body", guild_name);
                    break;
                }

                case MailMessage.AcceptedType:
                    this.Subject = RPGData.LocString("friend_accepted_mail_subject").Format();
                    this.Body = RPGData.LocString("friend_accepted_mail_body").Format(this.From.User);
                    break;

                // Admin mail keeps the server-supplied subject and body, replacing null with
                // empty, and is shown as coming from the system sender.
                case MailMessage.AdminType:
                    this.Subject = this.Subject ?? string.Empty;
                    this.Body = this.Body ?? string.Empty;
                    SetSystemSender();
                    break;

                case MailMessage.PurchaseIncentiveType:
                    // Unlike the effect branch, no empty-string default is passed here.
                    this.Subject = this.Payload.GetOrDefaultAs<string>("subject");
                    this.Body = this.Payload.GetOrDefaultAs<string>("body");
                    this.From.User = RPGData.LocString("thalia");
                    this.From.Icon = "thalia";
                    break;

                case MailMessage.GemSubReminderType:
                    this.Subject = RPGData.LocString("gem_sub_reminder_mail_subject").Format();
                    this.Body = RPGData.LocString("gem_sub_reminder_mail_body").Format();
                    this.From.User = RPGData.LocString("thalia").Format();
                    this.From.Icon = "thalia";
                    break;

                // Message types without a case, such as msg, msg_friend and msg_guild, keep their
                // loaded text, with null replaced by an empty string.
                default:
                    this.Subject = this.Subject ?? string.Empty;
                    this.Body = this.Body ?? string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Replaces the sender with the localized system name and uses the admin icon when no icon
        /// is given. The guild name is cleared so no guild is shown for system mail.
        /// </summary>
        void SetSystemSender(string icon_ = null)
        {
            this.From.User = RPGData.LocString("system_msg_sender").Format();
            this.From.Icon = string.IsNullOrEmpty(icon_) ? MailMessage.AdminType : icon_;
            this.From.GuildName = string.Empty;
        }
    }

    /// <summary>
    /// Sender identity stored in MailMessage.From, loaded from the "from" object of mail data and
    /// rewritten by MailMessage.Format for system and character senders.
    /// </summary>
    public class UserInfo : IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// IsFromAdmin treats 0 as an administrator sender.
        /// </summary>
        public long BFID;
        public int Rank;
        public string User;
        public string GuildName;
        public string Icon;

        #region IBFSerializable

        public byte VERSION
        {
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        /// <summary>
        /// As in MailMessage, zero and null members are omitted and come back as the same defaults
        /// on load.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            if (this.BFID != 0L)
            {
                serializer_.SerializeMember(nameof(BFID), (object) this.BFID, null, false);
            }

            if (this.Rank != 0)
            {
                serializer_.SerializeMember(nameof(Rank), (object) this.Rank, null, false);
            }

            if (this.User != null)
            {
                serializer_.SerializeMember(nameof(User), this.User, null, false);
            }

            if (this.GuildName != null)
            {
                serializer_.SerializeMember(nameof(GuildName), this.GuildName, null, false);
            }

            if (this.Icon != null)
            {
                serializer_.SerializeMember(nameof(Icon), this.Icon, null, false);
            }

            return;
        }

        /// <summary>
        /// Numbers go through Convert so any numeric boxed type is accepted, while the strings are
        /// cast directly. Unknown member names are ignored.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case nameof(BFID):
                    this.BFID = Convert.ToInt64(value_);
                    break;
                case nameof(Rank):
                    this.Rank = Convert.ToInt32(value_);
                    break;
                case nameof(User):
                    this.User = (string) value_;
                    break;
                case nameof(GuildName):
                    this.GuildName = (string) value_;
                    break;
                case nameof(Icon):
                    this.Icon = (string) value_;
                    break;
            }
        }

        public virtual void PostObjectDeserialize()
        {
            return;
        }

        public virtual void PreObjectSerialize()
        {
            return;
        }

        public virtual bool MemberDeserializationError(string member_, Exception exception_)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Scripts see User under the key "name", not "user"; other keys are lowercase snake-case
        /// field names. An unknown or null key throws ArgumentException.
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch ((((object) key_) == null) ? null : $"{key_}")
            {
                case "bfid":
                    return this.BFID;
                case "guild_name":
                    return this.GuildName;
                case "icon":
                    return this.Icon;
                case "name":
                    return this.User;
                case "rank":
                    return this.Rank;
            }

            throw new ArgumentException((((object) key_) == null) ? "<null>" : $"{key_}");
        }

        /// <summary>
        /// True for exactly the five keys ScriptGet serves, regardless of their current values.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            switch ((((object) key_) == null) ? null : $"{key_}")
            {
                case "bfid":
                    return true;
                case "guild_name":
                    return true;
                case "icon":
                    return true;
                case "name":
                    return true;
                case "rank":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same key table as ScriptGet, but returns false with a null result instead of throwing.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch ((((object) key_) == null) ? null : $"{key_}")
            {
                case "bfid":
                    result_ = this.BFID;
                    return true;
                case "guild_name":
                    result_ = this.GuildName;
                    return true;
                case "icon":
                    result_ = this.Icon;
                    return true;
                case "name":
                    result_ = this.User;
                    return true;
                case "rank":
                    result_ = this.Rank;
                    return true;
            }

            result_ = null;
            return false;
        }

        /// <summary>
        /// bfid must be a boxed long and user a string, or InvalidOperationException is thrown.
        /// guild and icon default to empty strings. rank is taken from any numeric value and
        /// converted to int, and otherwise stays 0.
        /// </summary>
        public static UserInfo LoadFromDictionary(Dictionary<string, object> data_)
        {
            if (data_ == null)
            {
                throw new ArgumentNullException(nameof(data_));
            }

            var user = new UserInfo();
            object value;

            if (!data_.TryGetValue("bfid", out value) || !(value is long))
            {
                throw new InvalidOperationException("missing or invalid parameter 'bfid'");
            }

            user.BFID = (long) value;

            if (!data_.TryGetValue("user", out value) || ((user.User = value as string) == null))
            {
                throw new InvalidOperationException("missing or invalid parameter 'user'");
            }

            // The 'as' assignment may leave GuildName null for a non-string value, which this
            // branch then replaces with an empty string. The "guild" key feeds the GuildName
            // field.
            if (!data_.TryGetValue("guild", out value) || ((user.GuildName = value as string) == null))
            {
                user.GuildName = string.Empty;
            }

            if (!data_.TryGetValue("icon", out value) || ((user.Icon = value as string) == null))
            {
                user.Icon = string.Empty;
            }

            if (data_.TryGetValue("rank", out value) && value.IsNumericValue())
            {
                user.Rank = value.CastToType<int>();
            }

            return user;
        }

        /// <summary>
        /// Builds a dictionary with the same keys LoadFromDictionary reads, holding zero and empty
        /// values.
        /// </summary>
        public Dictionary<string, object> DefaultDictionary()
        {
            return NamedValues.Create(
                "bfid", 0,
                "rank", 0,
                "user", string.Empty,
                "guild", string.Empty,
                "icon", string.Empty
            );
        }
    }
}
