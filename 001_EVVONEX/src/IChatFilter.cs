/*
 * Returns true for a chat message that should be filtered.
 */
using UnityEngine;
using EVVONEX.Chat;

public interface IChatFilter {
  bool ShouldFilter(ChatMessage msg);
}
