/*
 * Lets the player pick a title from a scrolling list that starts with a "No Title" entry. Setup
 * stores the caller's SetupState and fills the detail panel. Show builds the list, which reads
 * that state, so Setup must run first. Clicking rows changes SetupState.CurrentSelection in place
 * and refreshes the detail panel. Closing passes the final choice to OnClose and pops the dialog.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;
using UnityEngine;

public class TitleSelectDialog : DialogBase
{
    [Header("Dialog")]
    public dfLabel TitleLabel;
    public dfButton CloseButton;
    public DynamicSprite Icon;
    public dfLabel SelectedTitleNameLabel;
    public dfLabel SelectedTitleDescLabel;

    [Header("Scroll Panel")]
    public BFScrollPanel ListScroll;
    public ListItemProtoSimObject ScrollItemPrefab;
    
    /// <summary>
    /// Supplied by the caller. A null CurrentSelection means no title. TitleChoices must not be
    /// null, because it is copied and counted.
    /// </summary>
    public class SetupState
    {
        public EVVONEX.PELMEVEL.RPG.ProtoSimObject CurrentSelection;
        public List<EVVONEX.PELMEVEL.RPG.ProtoSimObject> TitleChoices;
        public Action<EVVONEX.PELMEVEL.RPG.ProtoSimObject> OnClose;
    }
    private SetupState mSetupState;

    /// <summary>
    /// The row currently marked as selected, kept so it can be unmarked when another row is
    /// clicked.
    /// </summary>
    ListItemProtoSimObject selectedListItem;
    /// <summary>
    /// The row bound to the null "No Title" entry. It is cleared if that same row is later rebound
    /// to a real title.
    /// </summary>
    ListItemProtoSimObject noTitleListItem;

    private EVVONEX.Unity.IAssetRequest _assetRequest;

    void OnDestroy()
    {
        if (_assetRequest != null)
        {
            _assetRequest.Cancel();
            _assetRequest = null;
        }
    }
    
    /// <summary>
    /// The untyped override casts to SetupState, so passing any other type throws
    /// InvalidCastException.
    /// </summary>
    public override void Setup(object setupState, Action callback)
    {
        Setup((SetupState)setupState, callback);
    }
    
    public void Setup(SetupState setupState, Action callback)
    {
        // The base class gets no state; this dialog keeps its own copy in mSetupState.
        base.Setup(null, callback);

        mSetupState = setupState;

        GuiHelper.SetText(TitleLabel, RPGData.LocString("title_select_window_title"));

        UpdateCurrentSelection();
    }

    public override void Show()
    {
        base.Show();
        PopulateList();
    }

    void PopulateList()
    {

        // Works on a copy so that inserting null does not change the caller's TitleChoices. With 3
        // choices this gives 4 rows, and row 0 is "No Title".
        var list = new List<EVVONEX.PELMEVEL.RPG.ProtoSimObject>(mSetupState.TitleChoices);
        
        // add the "No Title"
        list.Insert(0, null);

        ListScroll.Init(ScrollItemPrefab.gameObject, list, (control, item) =>
        {
            control.transform.localScale = Vector3.one;

            var listItem = control.GetComponent<ListItemProtoSimObject>();
            
            listItem.TemplatePanel.Width = ListScroll.Width;

            // hookup the data
            if (item != null)
            {
                listItem.SetProto(item);

                if (listItem == noTitleListItem)
                    noTitleListItem = null;
            }
            else
            {
                noTitleListItem = listItem;

                listItem.SetDataSimple(
                    RPGData.LocString("title_select_no_title_name"),
                    string.Empty,
                    string.Empty,
                    null);
            }

            // Compares by reference. When CurrentSelection is null, the "No Title" row is the one
            // marked as selected.
            if (item == mSetupState.CurrentSelection)
            {
                listItem.IsSelected = true;
                selectedListItem = listItem;
            } 
            else
            {
                listItem.IsSelected = false;
            }
            
            listItem.OnClicked = ListItemOnClicked;
        });
    }

    /// <summary>
    /// Clicking the selected real title deselects it by routing the click to the "No Title" row
    /// when that row is bound, or by clearing the selection directly when it is not. Clicking the
    /// already-selected "No Title" row changes nothing, because its null Proto equals the null
    /// selection.
    /// </summary>
    private void ListItemOnClicked(ListItemProtoSimObject listItem)
    {
        if (listItem.Proto != null && listItem.Proto == mSetupState.CurrentSelection)
        {
            if (noTitleListItem != null)
            {
                // reclick the "no title"
                ListItemOnClicked(noTitleListItem);
            }
            else
            {
                TitleSelected(null);
                listItem.IsSelected = false;
                selectedListItem = null;
            }
            return;
        }

        if (listItem.Proto != mSetupState.CurrentSelection)
        {
            TitleSelected(listItem.Proto);

            if (selectedListItem != null)
                selectedListItem.IsSelected = false;

            listItem.IsSelected = true;
            selectedListItem = listItem;
        }
    }

    /// <summary>
    /// The selection is written into the shared SetupState, so the caller's object sees the change
    /// even before OnClose runs.
    /// </summary>
    private void TitleSelected(EVVONEX.PELMEVEL.RPG.ProtoSimObject protoTitle)
    {
        // Update the local version
        mSetupState.CurrentSelection = protoTitle;

        // update ui
        UpdateCurrentSelection();
    }

    private void UpdateCurrentSelection()
    {
        // The fallback texts cover the no-title case. The description fallback also says whether
        // any titles were available at all.
        var protoTitle = mSetupState.CurrentSelection;

        GuiHelper.SetText(SelectedTitleNameLabel, protoTitle.GetDisplayName( RPGData.LocString("title_select_no_title_name")));
        GuiHelper.SetText(SelectedTitleDescLabel, protoTitle.GetDisplayDescription( mSetupState.TitleChoices.Count > 0 ? RPGData.LocString("title_select_no_title_desc") : RPGData.LocString("title_select_none_available_desc")));
        Icon.SetSprite(protoTitle.GetDisplayImage("UI/Textures/Achievement/Achievement_Empty"),false);
    }


    /// <summary>
    /// The back button simulates a Close click, so OnClose still receives the selection.
    /// </summary>
    public override bool OnHardwareBackButtonClicked()
    {
        // custom handling
        UIManager.Instance.Click(CloseButton);
        return true;
    }

    public void OnClick(dfControl control, dfMouseEventArgs args)
    {
        if (args.Source == CloseButton)
        {
            // send the result to the caller
            if (mSetupState.OnClose != null)
                mSetupState.OnClose(mSetupState.CurrentSelection);

            UIManager.Instance.PopDialog(this);
        }
    }
}
