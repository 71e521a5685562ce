using System;
using Action = System.Action;
using System.Collections.Generic;
using EVVONEX.Ads;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.Mail;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Server;
using EVVONEX.Session;

namespace EVVONEX.Hammer
{
    /// <summary>
    /// The player's side of the game: the RPG simulation, the UX objects showing it and the server
    /// session. User commands run on the simulation and are sent to the server as queued requests
    /// ("/game/command", the command BF-serialized in base64); a ServerFirst command runs only once
    /// the server has accepted it. Scripts reach it as "ux", and its context answers the
    /// sim_command_handler, sim_action_handler and dungeon_handler keys. A dungeon run goes in a
    /// DungeonSim of its own (DungeonSim), shown by its twin (Dungeon).
    /// </summary>
    public class RPGUX : IScriptInspectable, ITimeProvider, SimCommandEffect.Handler, SimActionEffect.Handler, StartDungeonEffect.Handler
    {
        public RPGSim RPGSim { get; private set; }
        public RPGSession Session { get; private set; }
        public UXManager Manager { get; private set; }
        public Context Context { get; private set; }
        public UXObject PlayerUX { get; private set; }
        public DungeonSim DungeonSim { get; set; }
        public DungeonUX Dungeon { get; set; }

        public bool AreAdsEnabled { get { return BFAds.AreAdsEnabled; } }

        public DateTime Now { get { return Session != null ? Session.Now() : DateTime.UtcNow; } }
        public DateTime RealTime { get { return DateTime.UtcNow; } }

        public RPGUX(RPGSim sim_, RPGSession session_)
        {
            RPGSim = sim_;
            Session = session_;
            Context = new Context(sim_.Context);
            Context.Set("ux", this);
            Context.Set(SimCommandEffect.HandlerKey, this);
            Context.Set(SimActionEffect.HandlerKey, this);
            Context.Set(StartDungeonEffect.HandlerKey, this);
            Manager = new UXManager(this, Context);
            new EventAction(sim_, (scopes_, event_) => Manager.Queue(event_, scopes_)).Subscribe();
            // A dungeon run's twin, with its HUD, is built when the run's sim says it started; it goes when the run says it is over.
            new EventAction(Manager, (scopes_, event_) =>
            {
                Dungeon = new DungeonUX(Manager, event_.ScriptGetAs<PELMEVEL.RPG.Dungeon>("new_dungeon"));
                UIManager.Instance.PushDialog<DungeonHUD>();
            }).Subscribe("StartDungeon");
            new EventAction(Manager, (scopes_, event_) => EndDungeon()).Subscribe("dungeon_complete");
            // A shared-value operation the sim decoded runs on the server; the records it changed load into the collections it named.
            new EventAction(Manager, (scopes_, event_) => Session?.ExecuteSharedValueOperation(((Core.Events.NamedEvent)event_).Params, res_ => LoadSharedValues(((Core.Events.NamedEvent)event_).Params, res_))).Subscribe("modify_shared_state");
            if (sim_.Player != null)
            {
                PlayerUX = new UXObject(Manager, sim_.Player);
            }
        }

        /// <summary>One frame: the simulations catch up with the clock, then the UX runs its queued work.</summary>
        public void Update()
        {
            RPGSim.Update(Now);
            if (DungeonSim != null) DungeonSim.Update(Now);
            Manager.Update();
        }

        /// <summary>
        /// Starts a run of the dungeon: generates it on the player's sim, starts it in a sim of its own whose events
        /// reach the UX and whose sim commands run on the player's sim.
        /// </summary>
        public DungeonSim StartDungeon(ProtoDungeon proto_, GeneratedCharacter[] team_ = null, Dictionary<string, object> params_ = null)
        {
            var generated = RPGSim.GenerateDungeon(proto_, team_, new Dictionary<string, object>(params_ ?? new Dictionary<string, object>()) { { "rand", new Core.Random(Now.Ticks) } });
            var sim = new DungeonSim { ProtoData = RPGSim.ProtoData };
            sim.Update(Now);
            sim.Context.Set(SimCommandEffect.HandlerKey, this);
            new EventAction(sim, (scopes_, event_) => Manager.Queue(event_, scopes_)).Subscribe();
            DungeonSim = sim;
            sim.StartDungeon(generated);
            return sim;
        }

        void StartDungeonEffect.Handler.StartDungeon(ProtoDungeon proto_, Dictionary<string, object> params_)
        {
            StartDungeon(proto_, null, params_);
        }

        static void LoadSharedValues(Dictionary<string, object> operation_, Response response_)
        {
            var names = operation_.GetOrDefaultAs<Dictionary<string, string>>("names", null);
            var parameters = operation_.GetOrDefaultAs<Dictionary<string, object>>("params", null);
            var modified = response_.IsError ? null : response_.JSONObject.GetOrDefaultAs<Dictionary<string, object>>("modified", null);
            if (modified == null || names == null || parameters == null) return;
            foreach (var record in modified)
            {
                var values = parameters.GetOrDefault(names.GetOrDefault(record.Key, record.Key), null) as ValueCollection;
                if (values != null) values.LoadSerializedValues(BFDeserializer.Base64DecodeAndDeserialize<Dictionary<string, object>>(SerializableTypes.Instance, (string)record.Value));
            }
        }

        /// <summary>Leaves the running dungeon: its twin and HUD go and its sim stops.</summary>
        public void EndDungeon()
        {
            UIManager.Instance.PopDialog(UIManager.Instance.GetTopDialog<DungeonHUD>()); // the HUD only: its reward stays on top
            if (Dungeon != null) Dungeon.Destroy();
            Dungeon = null;
            DungeonSim = null;
        }

        /// <summary>Runs the command on the next UX frame; see ProcessUserCommand.</summary>
        public void QueueUserCommand(SimCommand command_, Action onProcessed_ = null, Action<Response> onResponse_ = null)
        {
            Manager.QueueAction(() => ProcessUserCommand(command_, onProcessed_, onResponse_));
        }

        public void QueueUserCommand(ProtoCommand proto_, Dictionary<string, object> params_, Action onProcessed_ = null)
        {
            QueueUserCommand(CommandFor(proto_, params_), onProcessed_);
        }

        /// <summary>
        /// Runs the command now, then sends a user command to the server; a ServerFirst command
        /// runs once the server has accepted it. onResponse_ and a NamedCommand's OnResponse get
        /// the reply, or a ClientError response when the simulation refuses the command (which is
        /// then not sent).
        /// </summary>
        public void ProcessUserCommand(SimCommand command_, Action onProcessed_ = null, Action<Response> onResponse_ = null)
        {
            var user = command_ as UserCommand;
            var named = command_ as NamedCommand;
            bool serverFirst = user != null && user.ServerFirst && Session != null;
            Action<Response> respond = res =>
            {
                onResponse_.SafeInvoke(res);
                if (named != null) named.OnResponse.SafeInvoke(res);
            };
            Func<bool> run = () =>
            {
                try
                {
                    RPGSim.ProcessCommand(command_);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("RPGUX: " + command_ + " refused: " + e.Message);
                    respond(new Response(Response.ErrorType.ClientError, e.Message));
                    return false;
                }
                onProcessed_.SafeInvoke();
                return true;
            };
            command_.Time = RPGSim.Now;
            // An action's proto sets ServerFirst (and Fetch) in PreProcess, so that runs before the choice; a refusal is answered as run answers it.
            if (user != null && Session != null)
            {
                try { command_.PreProcess(RPGSim); }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("RPGUX: " + command_ + " refused: " + e.Message);
                    respond(new Response(Response.ErrorType.ClientError, e.Message));
                    return;
                }
                serverFirst = user.ServerFirst;
            }
            if (!serverFirst && !run())
            {
                return;
            }
            if (user == null || Session == null)
            {
                return;
            }
            Session.UserRequest(RPGSession.UserRequestType.Queued, "/game/command", res =>
            {
                if (!serverFirst || res.IsError || run())
                {
                    respond(res);
                }
            }, "command", BFSerializer.SerializeAndBase64Encode(SerializableTypes.Instance, command_));
        }

        /// <summary>A data command is found by its name when it is one of the RPG sim's named commands, otherwise by ID.</summary>
        private SimCommand CommandFor(ProtoCommand proto_, Dictionary<string, object> params_)
        {
            var named = RPGSim.ProtoData.RPGSimCommands;
            if (named != null && proto_.Name != null && named.GetOrDefault(proto_.Name) == proto_)
            {
                return new NamedCommand(proto_.Name, params_);
            }
            return new AnonymousActionCommand(proto_.ProtoID, params_);
        }

        /// <summary>Claims a mail message through the "process_mail" command, which applies its gifts and tells the server.</summary>
        public void ProcessMail(MailMessage message_)
        {
            message_.Read = true;
            QueueUserCommand(new NamedCommand("process_mail", "message", message_));
        }

        void SimCommandEffect.Handler.ProcessCommand(string name_, Dictionary<string, object> params_, Action onProcessed_, Action<object> onResponse_)
        {
            QueueUserCommand(new NamedCommand(name_, params_), onProcessed_, onResponse_ == null ? null : new Action<Response>(r => onResponse_(r)));
        }

        void SimActionEffect.Handler.ProcessAction(int id_, Dictionary<string, object> params_, Action onProcessed_, Action<object> onResponse_)
        {
            QueueUserCommand(new AnonymousActionCommand(id_, params_), onProcessed_, onResponse_ == null ? null : new Action<Response>(r => onResponse_(r)));
        }

        #region IScriptInspectable

        public object ScriptGet(object key_)
        {
            object result;
            if (!ScriptTryGet(key_, out result))
            {
                throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
            }
            return result;
        }

        public bool ScriptIsSet(object key_)
        {
            object result;
            return ScriptTryGet(key_, out result);
        }

        /// <summary>"player_ux", "manager", "session" and "dungeon_sim", then anything the UX context holds (the sim's globals).</summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "player_ux": result_ = PlayerUX; return true;
                case "manager": result_ = Manager; return true;
                case "session": result_ = Session; return true;
                case "dungeon_sim": result_ = DungeonSim; return true;
                default: return Context.ScriptTryGet(key_, out result_);
            }
        }

        #endregion
    }
}
