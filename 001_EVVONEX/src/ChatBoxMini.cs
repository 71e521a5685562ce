/*
 * Shows the newest message of ChatManager's primary channel on one label and sends lines typed
 * into the input box to that channel. ResumeChatListener subscribes to ChatManager, shows the last
 * message in the history and starts polling. Update then asks for new messages every PollSeconds,
 * and OnNewMessages puts the newest one on the label. SuspendChatListener, also called on destroy,
 * unsubscribes and stops the polling.
 */
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Chat;

/// <summary>
/// The town's one-line chat preview: shows the newest message of the primary channel while it
/// listens, polling the channel every few seconds; a line typed in the input box is sent to it.
/// </summary>
public class ChatBoxMini : MonoBehaviour, IChatSubscriber
{
    public dfLabel MessageLabel;
    public dfTextbox InputBox;

    const float PollSeconds = 3f;
    float _nextPoll;
    bool _listening;

    void Start()
    {
        if (InputBox != null)
            InputBox.TextSubmitted += (control_, text_) =>
            {
                var primary = ChatManager.Instance.Primary;
                // Nothing is sent, and the box keeps its text, when there is no client, the
                // primary channel is invalid or the line is empty.
                if (ChatManager.Instance.Client == null || !primary.ChannelDesc.IsValid || string.IsNullOrEmpty(text_))
                    return;
                InputBox.Text = string.Empty;
                ChatManager.Instance.Client.SendMessage(primary.ChannelDesc, new Dictionary<string, object> { { "message", text_ } },
                    channel_ => ChatManager.Instance.CheckForNewChatMessages(), error_ => { });
            };
    }

    void Update()
    {
        if (_listening && Time.time >= _nextPoll)
        {
            // The next poll time is set before the check, so one check is made per interval
            // whatever it returns.
            _nextPoll = Time.time + PollSeconds;
            ChatManager.Instance.CheckForNewChatMessages();
        }
    }

    public void ResumeChatListener()
    {
        ChatManager.Instance.Subscribe(this);
        _listening = true;
        _nextPoll = Time.time + PollSeconds;
        var history = ChatManager.Instance.Primary.History;
        // An empty history leaves the label as it was.
        if (history.Count > 0)
            ShowMessage(history[history.Count - 1]);
    }

    public void SuspendChatListener()
    {
        ChatManager.Instance.Unsubscribe(this);
        _listening = false;
    }

    void ShowMessage(ChatMessage message_)
    {
        object name, text;
        message_.Data.TryGetValue("name", out name);
        message_.Data.TryGetValue("message", out text);
        // A message with a "name" reads "name: text"; one without shows only its text, or nothing
        // when it has no "message" either.
        GuiHelper.SetText(MessageLabel, name != null ? name + ": " + text : (text ?? string.Empty).ToString());
    }

    void IChatSubscriber.OnChannelJoin(ChatChannel channel) { }

    void IChatSubscriber.OnChannelLeave(ChatChannel channel)
    {
        GuiHelper.SetText(MessageLabel, string.Empty);
    }

    void IChatSubscriber.OnNewMessages(ChatChannel channel, List<ChatMessage> newMessages)
    {
        // Only the newest message of each batch is shown.
        ShowMessage(newMessages[newMessages.Count - 1]);
    }

    void OnDestroy()
    {
        SuspendChatListener();
    }
}
