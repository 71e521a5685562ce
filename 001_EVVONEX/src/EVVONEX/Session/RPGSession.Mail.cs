using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.Mail;

namespace EVVONEX.Session
{
	/// <summary>The session's mailbox request.</summary>
	public partial class RPGSession
	{
		/// <summary>The player's messages: the reply's "messages", each read by MailMessage.LoadFromDictionary. Queued, so it answers after the commands sent before it.</summary>
		public void RequestInbox(Action<List<MailMessage>> onSuccess_, Action<Error> onError_)
		{
			UserRequest(UserRequestType.Queued, "/game/mail/inbox", res =>
			{
				var messages = res.JSONObject != null ? res.JSONObject.GetValueOrDefault("messages") as List<object> : null;
				if (messages == null)
				{
					Fail(res, "RequestInbox", onError_);
					return;
				}
				var inbox = new List<MailMessage>();
				foreach (Dictionary<string, object> message in messages)
					inbox.Add(MailMessage.LoadFromDictionary(message));
				onSuccess_?.Invoke(inbox);
			});
		}
	}
}
