/*
 * Runs the guild invite, pending-invite cancel and member kick flows and turns their server errors
 * into message boxes. Each flow shows the guild connecting pop-up, calls GuildManager with success
 * and fail callbacks, and hides the pop-up in both. On success it flashes a localized confirmation
 * and then runs the caller's callback; on failure it passes a UI key and the error to
 * MessageBoxForError. Cancel and kick first ask in a check/X message box, and the request is sent
 * only from its check callback.
 */
using System;
using Action = System.Action;
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Guilds;
using EVVONEX.Hammer;
using EVVONEX.Hammer.UI;
using EVVONEX.Session;
using EVVONEX.Stats;
using UnityEngine;

public static class GuildUXUtil
{
    public static void InvitePlayer(string playerId_, Action onSuccess_ = null)
    {
        GuildDialog.ShowGuildConnectingPopUp(RPGData.LocString("guild_request_invite"));
        GuildManager.Instance.InviteToGuild(playerId_, success: () =>
        {
            // Hiding the pop-up first means the confirmation or error box below never appears
            // while it is still up.
            GuildDialog.HideGuildConnectingPopUp();
            UIManager.Instance.ShowFlashyPopup(RPGData.LocString("invite_sent"));
            // onSuccess_ defaults to null here, so it is called through SafeInvoke rather than
            // invoked directly.
            onSuccess_.SafeInvoke();
        }, fail: error =>
        {
            GuildDialog.HideGuildConnectingPopUp();
            GuildUXUtil.MessageBoxForError("guild_invite", error);
        });
    }

    public static void ConfirmAndCancelPendingInvite(
        long userBFID_,
        string userName_,
        Action onSuccess_)
    {
        // A null or empty userName_ picks the no-name wording: "" gives
        // "guild_invite_cancel_message_no_name", while a name is formatted into
        // "guild_invite_cancel_message".
        LocalizedString question = string.IsNullOrEmpty(userName_) ? RPGData.LocString("guild_invite_cancel_message_no_name") : RPGData.LocStringFormat("guild_invite_cancel_message", userName_);
        // The X callback is null, so the removal request is sent only when the check is pressed.
        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, RPGData.LocString("guild_invite_cancel_title"), question, new Action(() =>
        {
            GuildDialog.ShowGuildConnectingPopUp();
            GuildManager.Instance.RemoveFromPendingInvite(userBFID_, success: () =>
            {
                GuildDialog.HideGuildConnectingPopUp();
                LocalizedString confirmation = string.IsNullOrEmpty(userName_) ? RPGData.LocString("guild_invite_cancel_no_name") : RPGData.LocStringFormat("guild_invite_cancel", userName_);
                UIManager.Instance.ShowFlashyPopup(confirmation);
                onSuccess_.SafeInvoke();
            }, fail: error =>
            {
                GuildDialog.HideGuildConnectingPopUp();
                GuildUXUtil.MessageBoxForError("guild_cancel_pending", error);
            });
        }), (Action) null);
    }

    public static void ConfirmAndPerformGuildKick(
        long memberBFID_,
        string memberName_,
        Action onSuccess_)
    {
        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckAndX, RPGData.LocString("guild_kick_title"), RPGData.LocStringFormat("guild_kick_message", memberName_), new Action(() =>
        {
            GuildDialog.ShowGuildConnectingPopUp();
            GuildManager.Instance.KickMember(memberBFID_, success: () =>
            {
                GuildDialog.HideGuildConnectingPopUp();
                UIManager.Instance.ShowFlashyPopup(RPGData.LocStringFormat("guild_kick_confirm", memberName_));
                // The kick is logged only after the server accepts it, and the guild ID is read
                // when the success callback runs.
                StatsTracking.LogGuildKick(memberBFID_, GuildManager.Instance.Guild.GuildID);
                onSuccess_.SafeInvoke();
            }, fail: error =>
            {
                GuildDialog.HideGuildConnectingPopUp();
                GuildUXUtil.MessageBoxForError("guild_kick", error);
            });
        }), (Action) null);
    }

    public static void MessageBoxForError(string uiKey_, Error error_) =>
        GuildUXUtil.MessageBoxForError(uiKey_, error_, (Action) null, (Action) null);

    /// <summary>
    /// error_.Message becomes the server key, so a null error_ throws a NullReferenceException
    /// here.
    /// </summary>
    public static void MessageBoxForError(
        string uiKey_,
        Error error_,
        Action okCb_,
        Action cancelCb_) =>
        UIManager.Instance.ShowMessageBox(GuildUXUtil.SetupStateForError(uiKey_, error_.Message, okCb_, cancelCb_));

    public static MessageBox.SetupState SetupStateForError(
        string uiKey_,
        string serverKey_,
        Action okCb_,
        Action cancelCb_)
    {
        // Three checks fall back to the generic guild error: a missing guild base, missing
        // ServerErrors, or a resolution that specifies no data.
        ProtoGuild guildBase = RPGData.GetGuildBase();
        if (guildBase == null)
            return GuildUXUtil.SetupStateForGenericError(okCb_, cancelCb_);
        ProtoServerError serverErrors = guildBase.ServerErrors;
        if (serverErrors == null)
            return GuildUXUtil.SetupStateForGenericError(okCb_, cancelCb_);
        // The UI key picks the flow, such as "guild_kick", and the server key is the error's
        // message; both are resolved against the guild's own error table.
        ServerErrorDisplayData errorDisplayData = serverErrors.Resolve(Hammer.UX.Context, uiKey_, serverKey_);
        if (!errorDisplayData.SpecifiesAnyData)
            return GuildUXUtil.SetupStateForGenericError(okCb_, cancelCb_);
        return new MessageBox.SetupState(true)
        {
            btnState = MessageBox.ButtonState.CheckOnly,
            title = (string) errorDisplayData.Title,
            message = (string) errorDisplayData.Body,
            okCb = okCb_,
            cancelCb = cancelCb_
        };
    }

    /// <summary>
    /// The message key is always "guild_error_generic", whatever UI key or server key led here.
    /// </summary>
    public static MessageBox.SetupState SetupStateForGenericError(Action okCb_, Action cancelCb_) =>
        new MessageBox.SetupState(true)
        {
            btnState = MessageBox.ButtonState.CheckOnly,
            title = (string) RPGData.LocString("error"),
            message = (string) RPGData.LocString("guild_error_generic"),
            okCb = okCb_,
            cancelCb = cancelCb_
        };
}
