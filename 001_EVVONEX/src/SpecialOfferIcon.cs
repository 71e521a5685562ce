using System;
using UnityEngine;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;

/// <summary>
/// One offer in the town's offer accordion: its icon, name and, for a running offer, the time left.
/// </summary>
[RequireComponent(typeof(dfPanel))]
public class SpecialOfferIcon : MonoBehaviour
{
    /// <summary>
    /// An offer that runs (a sim object with a lifetime) or one waiting to be taken (its proto).
    /// </summary>
    public class AnySpecialOffer
    {
        public SimObject ActiveOffer;
        public ProtoSimObject PendingOffer;

        public bool IsActive { get { return ActiveOffer != null; } }
        public ProtoSimObject ProtoOffer { get { return IsActive ? ActiveOffer.Proto as ProtoSimObject : PendingOffer; } }
    }

    public dfButton Button;
    public dfTextureSprite Icon;
    public dfLabel NameLabel;
    public dfLabel TimerLabel;

    AnySpecialOffer _offer;

    public ProtoSimObject ProtoOffer { get { return _offer != null ? _offer.ProtoOffer : null; } }

    public void Initialize(AnySpecialOffer offer_)
    {
        _offer = offer_;
        var proto = offer_.ProtoOffer;
        GuiHelper.SetText(NameLabel, proto != null ? proto.GetDisplayName() : string.Empty);
        if (Icon != null && proto != null && proto.UX != null && !string.IsNullOrEmpty(proto.UX.Icon))
            GuiHelper.LoadTexture(Icon, proto.UX.Icon);
        GuiHelper.SetVisible(TimerLabel, offer_.IsActive);
        UpdateTime();
    }

    public void UpdateTime()
    {
        if (_offer == null || !_offer.IsActive)
            return;
        var sim = EVVONEX.Hammer.Hammer.Sim;
        var end = sim.GetQueuedRemovalTime(_offer.ActiveOffer);
        var left = end.HasValue && end.Value > sim.Now ? end.Value - sim.Now : TimeSpan.Zero;
        GuiHelper.SetText(TimerLabel, EVVONEX.Hammer.Hammer.UX.ScriptInvoke<string>("format_timespan", left));
    }
}
