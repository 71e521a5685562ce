/*
 * Guild dialog panel that lists pending guild invites, newest first, in a scroll panel, and shows
 * an animated placeholder when there are none. When the view is set up, existing items are
 * refreshed for the current view type, then the content fades out before it is rebuilt. Fill
 * clears the panel, sorts the invite ids by send date, and binds each id to an invite sub-item
 * together with friend data for both players. The placeholder's original rotation is captured on
 * Start so it can be restored when the list is not empty.
 */
using EVVONEX.Guilds;

using System.Collections.Generic;

using UnityEngine;

public class GuildDialogPendingPanel : GuildDialogPanel
{
    public BFScrollPanel ScrollPanel;
    public Fader ContentFader;
    public GameObject invitePrefab;
    public dfTextureSprite NoPendingTexture;

    private Quaternion NoPendingBaseRotation;

    private void OnEnable()
    {
        // Each time the panel is enabled it starts hidden, so SetupView goes straight to Fill
        // instead of fading out first.
        ContentFader.SetOut();
    }

    private void Start()
    {
        // Captured once so HideNoPending can reset the texture's rotation after the placeholder
        // animation.
        NoPendingBaseRotation = NoPendingTexture.transform.localRotation;
    }

    protected override void SetupView()
    {
        foreach (dfControl control in ScrollPanel.Controls)
        {
            var subitem = control.GetComponent<GuildInviteSubItem>();
            subitem.Setup(mViewType);
        }

        if (ContentFader.showing)
        {
            // When content is visible, Fill runs as the fade-out callback, so rebuilding happens
            // only after the old items have faded.
            ContentFader.FadeOut(Fill);
        }
        else
        {
            Fill();
        }
    }

    private void Fill()
    {
        // Fill can run later as a fader callback. The Unity null check and the active check stop
        // it from touching a destroyed or hidden panel.
        if (this == null || gameObject.activeInHierarchy == false)
        {
            return;
        }

        ScrollPanel.Clear();
        List<long> all_pending_players = mGuildData.GetPendingInviteKeys();
        if (all_pending_players == null || all_pending_players.Count == 0)
        {
            AnimateInNoPending();
            return;
        }

        HideNoPending();

        // Sorts by descending send date. Ids with no invite entry are pushed toward the end.
        all_pending_players.Sort((long a, long b) => {
            GuildData.PendingInviteEntry lhs = mGuildData.GetPendingInviteEntryByBFID(a);
            GuildData.PendingInviteEntry rhs = mGuildData.GetPendingInviteEntryByBFID(b);

            if (lhs == null) return 1;
            if (lhs == null && rhs == null) return 0;
            if (rhs == null) return -1;

            return rhs.InviteDate.CompareTo(lhs.InviteDate);
        });

        ScrollPanel.Init(invitePrefab, all_pending_players, (obj, data) =>
        {
            var item = obj.GetComponent<GuildInviteSubItem>();
            if (item != null)
            {
                // The list key is the invited player's id, while the invite entry supplies the id
                // of the player who sent it. Both are resolved through FriendDataManager.
                var inviter = FriendDataManager.Instance.GetFriendDataImmediate(data);
                var invite = mGuildData.GetPendingInviteEntryByBFID(data);
                var invitedBy = FriendDataManager.Instance.GetFriendDataImmediate(invite.InvitedByBFID);
                item.Setup(mViewType, invite, inviter, invitedBy);
            }
        });

        ContentFader.FadeIn(null, false);
    }

    public override void OnClick(dfControl control, dfMouseEventArgs args)
    {

    }


    public void HideNoPending()
    {
        NoPendingTexture.transform.localRotation = NoPendingBaseRotation;

        Fader fadeIn = NoPendingTexture.GetComponent<Fader>();
        fadeIn.SetOut();
    }

    public void AnimateInNoPending()
    {
        // Already visible, so the animation is not restarted.
        if (NoPendingTexture.Opacity > 0)
        {
            return;
        }

        NoPendingTexture.FadeIn(null);
        // The parent shrinks from 1.3x to normal size in 0.12s, then rotates to zero with an
        // elastic ease over 1s after a 0.1s delay.
        iTween.ValueTo(NoPendingTexture.Parent.gameObject, iTween.Hash("from", new Vector3(1.3f, 1.3f, 1.3f), "to", Vector3.one, 
                        "time", 0.12f, "onupdate", (Vector3 scale) =>
        {
            NoPendingTexture.transform.localScale = scale;
        }));

        iTween.RotateTo(NoPendingTexture.Parent.gameObject, iTween.Hash(
           "rotation", new Vector3(0f, 0f, 0f),
           "time", 1f,
           "delay", 0.1f,
           "easetype", iTween.EaseType.easeOutElastic));
    }
}
