/*
 * Controls one floor of a tower view. Init sets up the floor's panels, chest icon, effects and
 * faders, and fills at least four enemy cards from the given characters and per-slot stats; it
 * also hooks the dialog's focus events so that effects switch off when the dialog loses focus.
 * Activate lights an unlit floor, and CompleteFloor dims it, stops its particle effects, opens the
 * chest and disables the enemy cards. Stopped particle systems are queued, and LateUpdate
 * deactivates each one once it has no live particles left. Clicking the level panel opens a loot
 * dialog holding this floor's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.Hammer;
using UnityEngine;

public class TowerSection: MonoBehaviour
{
    #region Editor Data

    public dfPanel TowerSectionPanel;
    public dfPanel EnemiesPanel;

    // Section
    public dfPanel TowerSection_Lit;
    public dfPanel TowerSection_Unlit;

    // Top
    public dfPanel TowerTop_Lit;
    public dfPanel TowerTop_Unlit;

    // Textures
    public dfTextureSprite TowerSection_Lit_Texture;
    public dfTextureSprite TowerSection_Unlit_Texture;
    public dfTextureSprite TowerTop_Lit_Texture;
    public dfTextureSprite TowerTop_Unlit_Texture;

    // Level Panel
    public dfPanel LevelPanel;
    public dfSprite ChestSprite;

    // Fader
    public Fader TowerSectionFader;	
    public Fader TowerTopFader;	

    // Tower level Text
    public dfLabel TowerLevel;

    // FX
    public GameObject Torch1;
    public GameObject Torch2;
    public GameObject[] TorchIgnitions;

    public GameObject Smolder1;
    public GameObject Smolder2;

    public GameObject Brazier1;
    public GameObject Brazier2;

    public GameObject EnemyGameObject;

    #endregion

    #region Public Data Fields

    // Enemies to Fight
    public List<GeneratedCharacter> Enemies = new List<GeneratedCharacter>();

    // Tower Section Data
    public bool IsTop;
    public bool IsActive;
    public bool IsComplete;
    public int Floor;

    public List<Dictionary<string, object>> Loot;
    public List<Dictionary<string, object>> Hoard;

    #endregion

    #region Private Data Fields

    // misc settings
    private bool firstUpdateAfterInit = false;
    /// <summary>
    /// Seconds left before Update stops the torch ignition particles. Init sets it to 2 and
    /// Activate to 1; once it is zero or below, Update stops them on every frame after that.
    /// </summary>
    private float mDelayDestroyIgnition;
    /// <summary>
    /// Particle systems that have been told to stop but whose objects stay active until LateUpdate
    /// finds them with no live particles.
    /// </summary>
    private List<ParticleSystem> stoppingParticleSystems = new List<ParticleSystem>();

    #endregion

    public void Init(TowerDialog dialog, int level, IList<GeneratedCharacter> characters, bool isTop, bool isActive, bool isComplete, IScriptInspectable enemyStats, string chest, List<Dictionary<string, object>> loot, List<Dictionary<string, object>> hoard)
    {
        // The handlers read IsActive, IsComplete and IsTop when they fire, so later Activate or
        // CompleteFloor calls change what a focus change does.
        dialog.UnFocused += () => ToggleEffects(false);
        dialog.Focused += () => ToggleEffects(true);
        
        // set data
        this.Floor = level;
        this.IsTop = isTop;
        this.IsActive = isActive;
        this.IsComplete = isComplete;
        this.Loot = loot;
        this.Hoard = hoard;

        // set chest
        string chestSpriteName = "chest" + chest + "Icon";

        if (isComplete)
            chestSpriteName += "_Open";
        ChestSprite.SpriteName = chestSpriteName;

        // Set textures
        TowerSection_Unlit_Texture.Texture = 
        TowerTop_Unlit_Texture.Texture = 
        TowerTop_Lit_Texture.Texture = 
        TowerSection_Lit_Texture.Texture = dialog.TowerTexture;

        // set panel display
        GuiHelper.SetActive(TowerSection_Lit, !isTop && isActive);
        GuiHelper.SetActive(TowerSection_Unlit, !isTop && !isActive);

        GuiHelper.SetActive(TowerTop_Unlit, isTop && !isActive);
        GuiHelper.SetActive(TowerTop_Lit, isTop && isActive);

        // set fx
        Torch1.SetActive(!isTop && isActive);
        Torch2.SetActive(!isTop && isActive);

        Smolder1.SetActive(false);
        Smolder2.SetActive(false);

        Brazier1.SetActive(isTop && isActive);
        Brazier2.SetActive(isTop && isActive);

        mDelayDestroyIgnition = 2f;

        // Set up faders
        TowerSectionFader.showing = !isTop && isActive;
        // Opacity is set directly, so the floor starts fully shown or hidden without a fade;
        // Activate fades it in later.
        TowerSectionFader.SetOpacity(TowerSectionFader.showing?1:0);

        TowerTopFader.showing = isTop && isActive;
        TowerTopFader.SetOpacity(TowerTopFader.showing?1:0);

        // set tower level
        GuiHelper.SetText(TowerLevel, RPGData.LocStringFormat("tower_level", level));

        // set character panels
        EnemyGameObject.SetActive(true);

        // EnemyGameObject is active only while it is cloned here, so new cards start active; it is
        // switched off again after the loop.
        while(EnemiesPanel.Controls.Count < 4)
        {
            EnemiesPanel.AddPrefab(EnemyGameObject);
        }
        
        for(int i=0; i<EnemiesPanel.Controls.Count; i++)
        {
            // Slots beyond the character count are hidden. For example, two characters and four
            // cards show cards 0 and 1 and hide cards 2 and 3.
            GeneratedCharacter character = i < characters.Count ? characters[i] : null;

            GuiHelper.SetActive(EnemiesPanel.Controls[i], character != null);

            if(character != null)
            {
                // Stats are looked up by slot index, so entries in enemyStats must follow the same
                // order as characters.
                object eachStats = enemyStats.ScriptGetAs<object>((long)i, null);

                RPGCharacterInfoCard card = EnemiesPanel.Controls[i].GetComponent<RPGCharacterInfoCard>();

                card.gameObject.SetActive(true);

                ProtoCharacter protoOverride = null;
                int protoId;
                // If proto_override is missing, unknown, or not a ProtoCharacter, protoOverride
                // stays null and the card uses the character's own prototype.
                if(eachStats != null && eachStats.ScriptTryGetAs<int>("proto_override", out protoId))
                {
                    protoOverride = RPGData.LoadedData.ProtoSimObjects.GetOrDefault(protoId, null) as ProtoCharacter;
                }

                card.Init(character, protoOverride);
                
                if(enemyStats != null)
                {
                    // A missing health value counts as 1; zero or below shows the card as disabled
                    // with its health bar hidden.
                    float health = eachStats.ScriptGetAs<float>("health", 1f);
                    if(health <= 0f)
                    {
                        card.SetDisabled(true, true);
                        GuiHelper.SetVisible(card.HealthBar, false);
                    }
                    else
                    {
                        card.SetDisabled(false, false);
                        card.SetHealth(health);
                    }
                }
                else
                {
                    GuiHelper.SetVisible(card.HealthBar, false);
                    card.SetDisabled(false, false);
                }

                // The tooltip uses the character's own prototype, not the override, and its first
                // active ability, so ActiveAbilities must hold at least one entry.
                ProtoCharacter proto = (ProtoCharacter)character.Proto;
                ProtoAbility ability = proto.ActiveAbilities[0];

                card.AddTooltip(new RPGHeroTooltipData()
                {
                    ProtoChar = proto,
                    ExtraText = RPGUIHelpers.GetElementColoredText(Hammer.UX.ScriptInvoke<string>("element_name", proto), ability.FriendlyName),
                    Description = ability.FriendlyDescription,
                    TooltipType = RPGHeroTooltip.TooltipType.CharacterCustom
                }, ToolTip.Align.Top);
            }
        }

        EnemyGameObject.SetActive(false);

        // The top floor is taller (917 against 316); Update places the level and enemy panels to
        // match this height.
        TowerSectionPanel.Height = IsTop ? 917 : 316;
        
        // The enemies panel (101) is drawn above the level panel (100). Activate and CompleteFloor
        // apply this order again.
        GuiHelper.SetZOrder(LevelPanel, 100);
        GuiHelper.SetZOrder(EnemiesPanel, 101);

        TowerSectionPanel.Invalidate();

        // The panel positions are set in the next Update rather than here; this flag makes that
        // happen only once.
        firstUpdateAfterInit = true;

        EnemiesPanel.GetComponent<dfPanelFlowLayout>().Center = IsTop;
    }

    /// <summary>
    /// Does nothing for floors that are neither active nor complete, so unlit floors stay dark. On
    /// lower floors the torches and smolder switch together.
    /// </summary>
    private void ToggleEffects(bool active)
    {
        if (!IsActive && !IsComplete)
        {
            return;
        }

        if (IsTop)
        {
            Brazier1.SetActive(active);
            Brazier2.SetActive(active);
        }
        else
        {
            Torch1.SetActive(active);
            Torch2.SetActive(active);

            Smolder1.SetActive(active);
            Smolder2.SetActive(active);
        }
    }

    void Update()
    {
        // Reset positions after init
        if(firstUpdateAfterInit)
        {
            // Top floors place both panels lower (y 485 and 430) than ordinary floors (y 185 and
            // 124), to fit the taller panel height set in Init.
            EnemiesPanel.RelativePosition = IsTop ? new Vector2(204, 485) : new Vector2(204, 185);
            LevelPanel.RelativePosition = IsTop ? new Vector2(261, 430) : new Vector2(261, 124);

            firstUpdateAfterInit = false;
        }

        if (mDelayDestroyIgnition <= 0)
        {
            DestroyIgnitionFlares(TorchIgnitions);
        }
        mDelayDestroyIgnition -= Time.deltaTime;
    }

    /// <summary>
    /// Lights the floor and fades it in. Only lower floors restart the ignition countdown, at one
    /// second; the top floor uses braziers and has no ignition step.
    /// </summary>
    public void Activate()
    {
        if (IsTop)
        {
            GuiHelper.SetActive(TowerTop_Lit, true);
            TowerTopFader.FadeIn(null, false);
            Brazier1.SetActive(true);
            Brazier2.SetActive(true);
        }
        else
        {
            GuiHelper.SetActive(TowerSection_Lit, true);
            TowerSectionFader.FadeIn(null, false);
            Torch1.SetActive(true);
            Torch2.SetActive(true);
            mDelayDestroyIgnition = 1f;
        }

        IsActive = true;
         
        GuiHelper.SetZOrder(LevelPanel, 100);
        GuiHelper.SetZOrder(EnemiesPanel, 101);
    }

    /// <summary>
    /// The fade-out lets the lit panel dim away. On lower floors the unlit panel is switched on
    /// beneath it first, and the smolder replaces the torches. The effects are stopped rather than
    /// deactivated, so their particles can finish before LateUpdate hides them.
    /// </summary>
    public void CompleteFloor()
    {
        if (IsTop)
        {
            TowerTopFader.FadeOut(null);
            StopFX(Brazier1);
            StopFX(Brazier2);
        }
        else
        {
            GuiHelper.SetActive(TowerSection_Unlit, true);
            TowerSectionFader.FadeOut(null);
            DestroyIgnitionFlares(TorchIgnitions);
            StopFX(Torch1);
            StopFX(Torch2);
            Smolder1.SetActive(true);
            Smolder2.SetActive(true);
        }

        // The chest name gains "_Open" here, so its closed and open sprites must differ only by
        // that suffix.
        IsComplete = true;
        ChestSprite.SpriteName = ChestSprite.SpriteName + "_Open";
        KillEnemies();

        GuiHelper.SetZOrder(EnemiesPanel, 101);
    }

    /// <summary>
    /// Only a ParticleSystem on each object itself is stopped; objects without one are skipped.
    /// </summary>
    private void DestroyIgnitionFlares(GameObject[] obj)
    {
        foreach (var each in obj)
        {
            var ps = each.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Stop();
                stoppingParticleSystems.Add(ps);
            }
        }
    }

    /// <summary>
    /// Every card is disabled, including slots that Init hid.
    /// </summary>
    public void KillEnemies()
    {
        foreach (var control in EnemiesPanel.Controls)
        {
            RPGCharacterInfoCard card = control.GetComponent<RPGCharacterInfoCard>();

            if (card != null)
            {
                card.SetDisabled(true, true);
            }
        }
    }

    public void Smoulder()
    {
        Smolder1.SetActive(true);
        Smolder2.SetActive(true);
    }
    
    /// <summary>
    /// Stops every particle system in obj and its children and queues each one, so LateUpdate can
    /// deactivate it once its particles have died out.
    /// </summary>
    private void StopFX(GameObject obj)
    {
        foreach (var ps in obj.GetComponentsInChildren<ParticleSystem>())
        {
            ps.Stop();
            stoppingParticleSystems.Add(ps);
        }
    }

    private void LateUpdate()
    {
        if (stoppingParticleSystems.Count == 0)
        {
            return;
        }

        // Finished systems are gathered first and removed afterwards, because removing items from
        // a list while a foreach runs over it would throw.
        List<ParticleSystem> finishedParticleSystems = new List<ParticleSystem>();
        foreach (var ps in stoppingParticleSystems)
        {
            if (ps != null && !ps.IsAlive())
            {
                finishedParticleSystems.Add(ps);
            }
        }

        DeactivateParticleSystems(finishedParticleSystems);
    }

    private void DeactivateParticleSystems(List<ParticleSystem> particleSystems)
    {
        foreach (var ps in particleSystems)
        {
            stoppingParticleSystems.Remove(ps);
            ps.gameObject.SetActive(false);
        }
    }

    public void OnClick(dfControl control, dfMouseEventArgs args)
    {
        // Only clicks on the level panel or its direct children count; args.Use marks the event as
        // handled.
        if ((args.Source == LevelPanel || args.Source.Parent == LevelPanel))
        {
            args.Use();
            var floor = Floor;

            UIManager.Instance.PushDialog<TowerFloorLootDialog>(new TowerFloorLootDialog.SetupState { Completed = IsComplete, Floor = floor, Loot = Loot, Hoard = Hoard}, null);
        }
    }
}
