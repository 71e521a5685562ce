/*
 * Runs a dialog where the player browses the evos they own, split into ordinary and celestial
 * tabs, picks one, sees what combining it costs and which heroes use it, triggers the combine
 * command and spins the 3D model by dragging. Setup takes its options from either a SetupState or
 * script parameters and loads a background scene asynchronously; Show waits for the pop-in
 * animation before building the list and selecting any preselected evo. SelectEvo looks up a
 * command named after the evo and hands it to SetupCosts, whose button callback refreshes the
 * list, the costs and the card after each combine. Mouse down, Update and mouse up share the drag
 * fields to rotate the model and then ease it back to its rest rotation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EVVONEX;
using Hammer = EVVONEX.Hammer;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using EVVONEX.Stats;
using EVVONEX.Unity;
using UnityEngine;

public class CombineEvoDialog : DialogBase
{
    /// <summary>
    /// Start options for the dialog: which tab to open and an optional evo to select once the list
    /// is built.
    /// </summary>
    public class SetupState
    {
        public Type initialType;
        public ProtoCharacter initialEvo;

        /// <summary>
        /// A SetupState is returned unchanged; a ScriptSetupState supplies "initial_type" (default
        /// Evos) and "initial_evo" from its parameters. Anything else, null included, fails both
        /// casts and throws InvalidOperationException.
        /// </summary>
        public static SetupState FromObject(object obj_)
        {
            var opts = obj_ as SetupState;
            if (opts != null)
                return opts;

            var ss = obj_ as ScriptSetupState;
            if (ss != null)
            {
                return new SetupState
                {
                    initialType = ss.Params.GetOrDefaultAs("initial_type", Type.Evos),
                    initialEvo = ss.Params.GetOrDefaultAs<ProtoCharacter>("initial_evo"),
                };
            }

            throw new InvalidOperationException("object is not a valid SetupState");
        }
    }

    /// <summary>
    /// Tab filter used by SetupEvos: Celestials keeps evos whose name contains "Celestial", Evos
    /// keeps all the others.
    /// </summary>
    public enum Type
    {
        Evos,
        Celestials,
    }

    public dfButton CloseButton;
    public dfButton EvosButton;
    public dfButton CelestialsButton;

    public dfTextureSprite CharacterRenderTexture;

    public ProtoActionButton CombineActionButton;

    public BFScrollPanel EvosScrollPanel;
    public BFScrollPanel EvoHeroeScrollPanel;
    public dfScrollPanel EvoCostScrollPanel;

    public GameObject EvoGameObject;
    public GameObject MiniHeroItem;
    public GameObject EvoCostGameObject;

    public CharacterModelSubItem CharacterModel;

    public dfPanel ResourcesCostPanel;
    public dfLabel ResourceCost;

    public Fader ThaliaFader;
    public Fader CombineFader;
    public Fader CombineEvosFader;
    public Fader ThaliaLarvaFader;

    public PopIn PopIn;

    /// <summary>
    /// Tab currently built into EvosScrollPanel; it starts null so the first SetupEvos always takes
    /// the full Init path instead of Refresh.
    /// </summary>
    private Type? _type = null;
    private SetupState _state;

    private CharacterCardEnvironment _environment;

    #region Evos
    /// <summary>
    /// Owned count for each evo in the current tab, rebuilt on every SetupEvos; the card level
    /// labels read it, so it must be filled before the panel is initialised or refreshed.
    /// </summary>
    private readonly Dictionary<ProtoCharacter, int> _evoInventory = new Dictionary<ProtoCharacter, int>();

    /// <summary>
    /// Hero cards from SetupEvoOtherHeroes keyed by character name; an existing key is removed
    /// first so rebuilding the list does not throw on a duplicate Add.
    /// </summary>
    private readonly Dictionary<string, RPGCharacterInfoCard> evoItems = new Dictionary<string, RPGCharacterInfoCard>();
    #endregion

    // Drag Related
    #region Drag Related
    private Character _character = null;
    /// <summary>
    /// Non-null while a drag or the return rotation is in progress; Update clears it once the model
    /// is back at rest.
    /// </summary>
    private GameObject _dragSource = null;
    /// <summary>
    /// Model rotation captured at press time, used as the rest target after release.
    /// </summary>
    private Quaternion _dragQuat = Quaternion.identity;
    /// <summary>
    /// Set on release; switches UpdateDragCharacter from following the mouse to easing back.
    /// </summary>
    private bool _dragDone = false;
    /// <summary>
    /// Becomes true once the model has turned more than 20 degrees, so releasing plays the "hop"
    /// reaction.
    /// </summary>
    private bool _dragging = false;
    #endregion

    public override void Setup(object state_, Action callback_ = null)
    {
        Setup(SetupState.FromObject(state_), callback_);
    }

    private void Setup(SetupState state_, Action callback_)
    {
        if (state_ == null)
            throw new ArgumentNullException(nameof(state_));

        _state = state_;

        // With opacity 0 and showing false, the Thalia panel stays hidden instead of appearing
        // until Show selects the preselected evo.
        if (_state.initialEvo != null)
        {
            ThaliaFader.SetOpacity(0f);
            ThaliaFader.showing = false;
        }

        // The callback places a clone of the loaded environment at the dialog's transform, runs
        // the caller's callback, then points CharacterModel at the scene's anchor;
        // SetupCharacterModel checks those two values, so a selection made before loading finishes
        // builds no model.
        DialogAssetRequest<CharacterCardEnvironment>(
            "UI/BackgroundScenes/CombineEvos/evoScene_01",
            environment =>
            {
                _environment =
                    Instantiate(environment.asset.gameObject)
                        .GetComponent<CharacterCardEnvironment>();

                _environment.transform.position = transform.position;
                _environment.transform.rotation = transform.rotation;

                if (callback_ != null)
                    callback_();

                CharacterModel.CharacterPosition = _environment.CharacterAnchor;
                CharacterModel.CharacterParent = _environment.gameObject;
            }
        );

        // Runs as soon as the asset request is made, without waiting for the environment to
        // arrive.
        base.Setup(state_);
    }

    public override void Show()
    {
        base.Show();

        // List building and initial selection wait for the pop-in to finish, while the tab focus
        // below is applied immediately.
        PopIn.Play(() =>
        {
            SetupEvos(_state.initialType);

            if (_state.initialEvo != null)
                SelectEvo(_state.initialEvo);
            
            EvosScrollPanel.FadeIn();
        });

        switch (_state.initialType)
        {
            case Type.Evos:
                EvosButton.FocusTab();
                break;
            case Type.Celestials:
                CelestialsButton.FocusTab();
                break;
        }
    }

    /// <summary>
    /// Builds the model only after the environment callback has set both parent and anchor; earlier
    /// calls do nothing.
    /// </summary>
    private void SetupCharacterModel(ProtoCharacter evo, bool evolving = false)
    {
        if (CharacterModel.CharacterParent != null && CharacterModel.CharacterPosition != null)
        {
            CharacterModel.SetCharacterModelFromProtoData(evo, 0.7f, true, evolving);
        }
    }

    /// <summary>
    /// Takes the keys of the player's "evos" collection, maps each to loaded character data and
    /// keeps those matching the tab. Each count comes from the script value evos.&lt;name&gt;,
    /// default 0. On the same tab Refresh reuses the cards, whose labels read the fresh counts; on
    /// a new tab Init rebuilds them.
    /// </summary>
    private void SetupEvos(Type? type)
    {
        var player = Hammer.Hammer.Sim.Player;
        var evos = (from evoName in
            player.Proto.Values.Values.GetOrDefaultAs<ProtoValueCollection>("evos").Values.Keys.ToList()
            select RPGData.LoadedData.Characters.GetOrDefault(evoName)
            into evo
            where (type == Type.Celestials) == evo.Name.Contains("Celestial")
            select evo).ToList();

        _evoInventory.Clear();

        foreach (var ev in evos)
            _evoInventory.Add(ev, ((object) Hammer.Hammer.Sim.Player).ScriptGetAs("evos", (object) null).ScriptGetAs(ev.Name, 0));

        if (_type != type)
        {
            EvosScrollPanel.Init(EvoGameObject, evos, (obj, data) =>
            {
                obj.name = data.Name; // each card named after its evo, so that a tap finds it
                var infoCard = obj.GetComponent<RPGCharacterInfoCard>();
                if (infoCard != null)
                {
                    infoCard.Init(data);
                    GuiHelper.SetText(infoCard.LevelLabel, _evoInventory[data]);
                    GuiHelper.SetVisible(infoCard.LevelLabel, true);
                }
            });
        }
        else
        {
            EvosScrollPanel.Refresh();
        }

        _type = type;
    }


    #region Evos
    /// <summary>
    /// Lists heroes from GetHeroAscensionListByEvo for this evo; a card is disabled when the player
    /// has no such character or it is not summoned.
    /// </summary>
    private void SetupEvoOtherHeroes(ProtoCharacter evo)
    {
        EvoHeroeScrollPanel.DestroyAllChildren();
        EvoHeroeScrollPanel.Init(MiniHeroItem, RPGData.LoadedData.GetHeroAscensionListByEvo(evo, Hammer.Hammer.Sim), (o, character) =>
        {
            o.AddTooltip(string.Empty, character.FirstStageCharacter.GetFancyName());
                
            var infoCard = o.GetComponent<RPGCharacterInfoCard>();
            if (infoCard != null)
            {
                if (evoItems.ContainsKey(character.Name))
                    evoItems.Remove(character.Name);

                evoItems.Add(character.Name, infoCard);

                infoCard.Init(character);
                var rpgCharacter = Hammer.Hammer.Sim.Player.GetCharacter(character);
                infoCard.SetDisabled(rpgCharacter == null || !rpgCharacter.Summoned);
            }
        });
    }

    /// <summary>
    /// Both panels are cleared first, so calling this again after a combine replaces the rows
    /// instead of appending. A cost whose resource appears in the player's evos "values" list
    /// becomes an EvoCostItem, which OnClick routes to the drop-dungeon dialog; any other cost
    /// becomes a text label.
    /// </summary>
    private void SetupCosts(ProtoCommand action, ProtoCharacter evo)
    {
        EvoCostScrollPanel.DestroyAllChildren();
        ResourcesCostPanel.DestroyAllChildren();

        var evos = ((object)Hammer.Hammer.Sim.Player).ScriptGetAs("evos", (object)null)
            .ScriptGetAs<IList>("values", null);

        foreach (var costData in action.Costs.EvaluateCosts(Hammer.Hammer.Sim.Context))
        {
            if (evos != null && evos.Contains(costData.Resource))
            {
                var item = EvoCostScrollPanel.AddPrefab(EvoCostGameObject);
                var evoCostItem = item.GetComponent<EvoCostItem>();
                evoCostItem.Setup(this, costData, (b) =>
                {
                    var value = b.Data.Resource as BaseValue;
                    if (value != null)
                    {
                        var currentLevel = costData.Resource.Get();
                        var storedLevel = 0;
                        Extensions.TryCastToType(currentLevel, out storedLevel);
                    }
                });
            }
            else
            {
                var panel = ResourcesCostPanel.AddPrefab(ResourceCost.gameObject);
                var costLabel = panel.GetComponent<dfLabel>();
                GuiHelper.SetText(costLabel, costData.GetCostText());
            }
        }

        EvoCostScrollPanel.FitWidthToContents(10);
        ResourcesCostPanel.FitWidthToContents(10);

        // StayEnabledIfCostsNotMet keeps the button clickable when costs are short. After
        // processing, the queued refresh reloads the current tab (taking the Refresh path because
        // _type is unchanged), plays the cheer effect, rebuilds the costs so the counts reflect
        // what was spent, and highlights the evo's card.
        var state = new ProtoActionButton.State
        {
            ProtoAction = action,
            Context = Hammer.Hammer.Sim.Context,
            OnProcessed = s =>
            {
                Hammer.Hammer.UX.Manager.QueueAction(() =>
                {
                    SetupEvos(_type);

                    CharacterModel.PlaySceneEffect("cheer");

                    SetupCosts(action, evo);

                    AnimateEvo(evo);
                });
            },
            LeaveText = true,
            StayEnabledIfCostsNotMet = true,
        };

        CombineActionButton.Setup(state, null);
    }

    /// <summary>
    /// Matches cards by ProtoCharacter reference; the sheen always plays on a matching card, but
    /// the wobble plays only if a ButtonWobble component is attached.
    /// </summary>
    private void AnimateEvo(ProtoCharacter evo)
    {
        foreach (dfControl ctrl in EvosScrollPanel.Controls)
        {
            RPGCharacterInfoCard card = ctrl.GetComponent<RPGCharacterInfoCard>();

            if (card != null && card.ProtoCharacter == evo)
            {
                card.AnimateSheen();
                var wobble = ctrl.GetComponent<ButtonWobble>();

                if (wobble != null)
                {
                    wobble.PlayWobble();
                }
            }
        }
    }

    /// <summary>
    /// Does nothing for a null evo or an empty dungeon list; otherwise pushes the selector dialog
    /// with the dungeons in the current sim context.
    /// </summary>
    private void ShowEvoDropDungeons(ProtoCharacter evo_)
    {
        if (evo_ == null)
            return;

        var dungeons = RPGUIHelpers.GetEvoDropDungeons(evo_);

        if (dungeons.Count > 0)
        {
            var state = new EvoDungeonList.SetupState
            {
                dungeons = dungeons,
                protoCharacter = evo_,
                context = Hammer.Hammer.Sim.Context,
            };

            UIManager.Instance.PushDialog<EvoDungeonSelector>(new EvoDungeonSelector.SetupState {EvoListState = state});
        }
    }
    #endregion

    #region Input Related
    /// <summary>
    /// Only presses on the render texture start a drag, and a dead model ignores them. The rest
    /// rotation is captured only when no return is in progress, so pressing during the ease-back
    /// keeps the earlier rest rotation as the target.
    /// </summary>
    public void OnMouseDown(dfControl control_, dfMouseEventArgs args_)
    {
        if (args_.Source == CharacterRenderTexture)
        {
            if (CharacterModel.mCharacterModel.ScriptGetAs<bool>("dead"))
                return;

            _dragSource = CharacterModel.mCharacterModel.GameObject;

            if (_dragSource != null && !_dragDone)
            {
                _dragQuat = _dragSource.transform.localRotation;
            }
        }
    }

    /// <summary>
    /// Releasing starts the return in UpdateDragCharacter; the hop plays only if the drag passed
    /// the 20-degree threshold.
    /// </summary>
    public void OnMouseUp(dfControl control_, dfMouseEventArgs args_)
    {
        if (_dragSource != null)
        {
            _dragDone = true;

            if (_dragging)
            {
                CharacterModel.Execute("hop");
                _dragging = false;
            }
        }
    }
    #endregion

    /// <summary>
    /// Simulates a Close click so the back button pops the dialog and logs the close event exactly
    /// as the button does.
    /// </summary>
    public override bool OnHardwareBackButtonClicked()
    {
        UIManager.Instance.Click(CloseButton);
        return true;
    }

    /// <summary>
    /// Sources are checked in order: close, the two tabs, then children of the cost panel and of
    /// the evo list. Events log the player's rank index plus one.
    /// </summary>
    public void OnClick(dfControl control, dfMouseEventArgs args)
    {
        if (args.Source == CloseButton)
        {
            UIManager.Instance.PopDialog(this);
            StatsTracking.LogEvent("evo_combine", 1, Hammer.Hammer.Sim.Player.Rank.Index+1, "ui", "evo_combine", "close",
                new[]{ "basic", "player", "economy" });
        }
        else if (args.Source == EvosButton)
        {
            SetupEvos(Type.Evos);
        }
        else if (args.Source == CelestialsButton)
        {
            SetupEvos(Type.Celestials);
        }
        else if (args.Source.Parent == EvoCostScrollPanel)
        {
            var card = args.Source.GetComponent<EvoCostItem>();
            if (card != null)
                ShowEvoDropDungeons(card.ProtoCharacter);
        }
        else if (args.Source.Parent == EvosScrollPanel)
        {
            var evoCard = args.Source.GetComponent<RPGCharacterInfoCard>();
            if (evoCard != null)
            {
                SelectEvo(evoCard.ProtoCharacter);
                StatsTracking.LogEvent(evoCard.ProtoCharacter.Name, 1, Hammer.Hammer.Sim.Player.Rank.Index+1, "ui", "evo_combine", "formula",
                    new[] { "basic", "player", "economy" });
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        UpdateDragCharacter();
    }

    /// <summary>
    /// While held, each frame turns the model about Y by Mouse X times -10 degrees; an axis value
    /// of 0.5 turns it -5 degrees. After release, each frame slerps 20% of the way back to the rest
    /// rotation; within 0.5 degrees it snaps there and clears the drag state.
    /// </summary>
    private void UpdateDragCharacter()
    {
        if (_dragSource != null)
        {
            if (!_dragDone)
            {
                var offset = Input.GetAxis("Mouse X") * -10f;
                _dragSource.transform.Rotate(new Vector3(0, offset, 0));

                var diff = Mathf.Abs(_dragQuat.eulerAngles.y - _dragSource.transform.eulerAngles.y);
                if (diff > 20)
                {
                    _dragging = true;
                }
            }
            else
            {
                var diff = Mathf.Abs(_dragQuat.eulerAngles.y - _dragSource.transform.eulerAngles.y);

                if (diff > 0.5f)
                {
                    _dragSource.transform.localRotation =
                        Quaternion.Slerp(_dragSource.transform.localRotation, _dragQuat, 0.2f);
                }
                else
                {
                    _dragSource.transform.localRotation = _dragQuat;
                    _dragDone = false;
                    _dragSource = null;
                }
            }
        }
    }

    /// <summary>
    /// Looks up the combine command named after the evo. Without one, the larva panel fades in and
    /// the combine panel fades out; with one, the costs are built and the panels swap back only if
    /// the larva panel was showing. Then the model and hero list are rebuilt, and the Thalia panel
    /// gives way to the combine panel.
    /// </summary>
    private void SelectEvo(ProtoCharacter evo)
    {
        if (evo == null)
            return;

        ProtoCommand action;
        RPGData.LoadedData.RPGSimCommands.TryGetValue(evo.Name, out action);

        if (action == null)
        {
            ThaliaLarvaFader.FadeIn();
            CombineEvosFader.FadeOut();
        }
        else
        {
            SetupCosts(action, evo);

            if (ThaliaLarvaFader.showing)
            {
                CombineEvosFader.FadeIn();
                ThaliaLarvaFader.FadeOut();
            }
        }

        // character stuff
        SetupCharacterModel(evo);

        SetupEvoOtherHeroes(evo);

        ThaliaFader.FadeOut();
        CombineFader.FadeIn();
    }

    /// <summary>
    /// The environment was instantiated as its own root object, so it is destroyed explicitly along
    /// with the dialog.
    /// </summary>
    private void OnDestroy()
    {
        if (_environment != null)
        {
            Destroy(_environment.gameObject);
        }
    }
}
