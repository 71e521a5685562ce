/*
 * Three display modes for a dialog: fullscreen, popup or exclusive popup.
 */
using EVVONEX;
using EVVONEX.Chat;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using UnityEngine;

public enum DialogMode{
 Fullscreen,
 Popup,
 ExclusivePopup
}
