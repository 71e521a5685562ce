/*
 * Shows a modal dialog holding one friend entry: setup builds the entry from a prefab under the
 * visible panel, wires it to close the dialog when done, and fades in the dark backdrop. Clicking
 * the backdrop or the panel itself also closes it.
 */
using UnityEngine;
using System;
using Action = System.Action;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;

public class FriendItemDialog : DialogBase
{
    public class SetupState
    {
        public Simulation Sim;
        public UIFriendResolver FriendResolver;
        public PlayerFriendData FriendData;
    }

    public dfPanel VisiblePanel;

    public dfSlicedSprite DarkBG;

    public GameObject FriendSubItemPrefab;

    private SetupState mState;




    /// <summary>
    /// The state must be a SetupState, or the cast throws.
    /// </summary>
    public override void Setup(object state, Action callback)
    {
        Setup( (SetupState)state, callback );
    }

    private void Setup(SetupState state, Action callback)
    {
        mState = state;

        GameObject o = Instantiate(FriendSubItemPrefab) as GameObject;
        o.transform.parent = VisiblePanel.gameObject.transform;

        FriendSubItem friendSubItem = o.GetComponent<FriendSubItem>();
        // The entry's callback pops this dialog once the entry reports it has finished.
        friendSubItem.Init(mState.FriendData, new FriendSubItem.InviteInfo() { 
            Sim = mState.Sim, 
            FriendResolver = mState.FriendResolver 
        }, delegate() {
            UIManager.Instance.PopDialog(this);
        });

        DarkBG.GetComponent<Fader>().FadeIn();

        // The base receives null because the state is already kept in mState.
        base.Setup(null, callback);
    }

    public void OnComplete()
    {
        UIManager.Instance.PopDialog(this);
    }

    public override void Show()
    {
        base.Show();
        VisiblePanel.GetComponent<PopIn>().Play();
    }

    
    new public void OnClick( dfControl control, dfMouseEventArgs args )
    {
        if (!InputEnabled)
        {
            return;
        }
        
        if (args.Source == null) {
            return;
        }
        
        BFDebug.Log("Choose Dungeon OnClick:  " + control.name + "   source: " + args.Source.name);
        
       
        // Only clicks whose source is the backdrop or the panel itself close the dialog; clicks on
        // the entry's own controls have other sources.
        if (args.Source == DarkBG || 
            args.Source == VisiblePanel) {
            UIManager.Instance.PopDialog(this);
        }
       
    }

}
