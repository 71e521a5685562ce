using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Chat;

/// <summary>
/// The town's one-line chat preview: shows the newest message of the primary channel while it
/// listens.
/// </summary>
public class ChatBoxMini : MonoBehaviour, IChatSubscriber
{
    public dfLabel MessageLabel;

    public void ResumeChatListener()
    {
        ChatManager.Instance.Subscribe(this);
        var history = ChatManager.Instance.Primary.History;
        if (history.Count > 0)
            ShowMessage(history[history.Count - 1]);
    }

    public void SuspendChatListener()
    {
        ChatManager.Instance.Unsubscribe(this);
    }

    void ShowMessage(ChatMessage message_)
    {
        object name, text;
        message_.Data.TryGetValue("name", out name);
        message_.Data.TryGetValue("message", out text);
        GuiHelper.SetText(MessageLabel, name != null ? name + ": " + text : (text ?? string.Empty).ToString());
    }

    void IChatSubscriber.OnChannelJoin(ChatChannel channel) { }

    void IChatSubscriber.OnChannelLeave(ChatChannel channel)
    {
        GuiHelper.SetText(MessageLabel, string.Empty);
    }

    void IChatSubscriber.OnNewMessages(ChatChannel channel, List<ChatMessage> newMessages)
    {
        ShowMessage(newMessages[newMessages.Count - 1]);
    }

    void OnDestroy()
    {
        SuspendChatListener();
    }
}
