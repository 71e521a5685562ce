using System;
using Action = System.Action;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Session;
using UnityEngine;

namespace EVVONEX.Hammer.UI
{
  /// <summary>Some helpers to turn error keys into user-facing messages.</summary>
  public static class ServerErrorHelpers
  {
    /// <summary>Shows a standard "generic" error message box, using the error string for
    /// display, and (if possible) the correct error display message for the <paramref name="dataKey_"/>
    /// and <paramref name="uiKey_"/>.</summary>
    /// <param name="dataKey_">The key of the <see cref="ProtoServerError"/> to use for data.</param>
    /// <param name="uiKey_">The key that specifies the UI to find an error message for.</param>
    /// <param name="error_">The underlying error that occurred.</param>
    /// <param name="okCallback_">Optional callback to be executed once the internal popup resolves.</param>
    public static void ShowErrorMessageBox(
      string dataKey_,
      string uiKey_,
      Error error_,
      Action okCallback_ = null)
    {
      // Throws on a null or empty data key, since both the ServerError lookup and the generic
      // message key are built from it.
      if (dataKey_.IsNullOrEmpty())
        throw new ArgumentNullException("dataKey_");
      if (error_ == null)
        throw new ArgumentNullException("error_");

      UIManager.Instance.ShowMessageBox(
        GetErrorMessageState(dataKey_, uiKey_, serverKey_: error_.Message, okCallback_: okCallback_));
    }

    /// <summary>Gets some new setup data for a <see cref="MessageBox"/> to show an error message with the
    /// specified details.</summary>
    /// <param name="dataKey_">The key of the <see cref="ProtoServerError"/> to use for data.</param>
    /// <param name="uiKey_">The key that specifies the UI to find an error message for.</param>
    /// <param name="serverKey_">The key of the error in the UI that should also be shown.</param>
    /// <param name="okCallback_">The callback for when the OK button is pressed.</param>
    /// <returns>The newly built setup state.</returns>
    public static MessageBox.SetupState GetErrorMessageState(
      string dataKey_,
      string uiKey_,
      string serverKey_,
      Action okCallback_ = null)
    {
      if (dataKey_.IsNullOrEmpty())
        throw new ArgumentNullException("dataKey_");

      // With no UI key there is nothing to resolve, so this goes straight to the generic message
      // for dataKey_.
      if (uiKey_.IsNullOrEmpty())
        return GetGenericErrorMessageState(dataKey_, okCallback_);

      ProtoDataRoot loadedData = RPGData.LoadedData;
      if (loadedData == null)
        return GetGenericErrorMessageState(dataKey_, okCallback_);

      if (loadedData.ErrorMessages == null)
        return GetGenericErrorMessageState(dataKey_, okCallback_);

      // GetOrDefault returns null for an unknown data key, which is handled below by falling back
      // to the generic message.
      ProtoServerError protoServerError = loadedData.ErrorMessages.GetOrDefault(dataKey_);
      if (protoServerError == null)
        return GetGenericErrorMessageState(dataKey_, okCallback_);

      ServerErrorDisplayData data = protoServerError.Resolve(Hammer.UX.Context, uiKey_, serverKey_);
      // A resolved entry with neither title nor body would give an empty box, so the generic
      // message is used instead.
      if (!data.SpecifiesAnyData)
        return GetGenericErrorMessageState(dataKey_, okCallback_);

      return new MessageBox.SetupState(true)
      {
        charPose = "frown",
        btnState = MessageBox.ButtonState.CheckOnly,
        title = data.Title,
        message = data.Body,
        okCb = okCallback_
      };
    }

    /// <summary>
    /// The message key is formed by prefixing "generic_error_" to the data key. For example, data
    /// key "shop" reads the localized string "generic_error_shop", so each data key needs a
    /// matching localized entry.
    /// </summary>
    public static MessageBox.SetupState GetGenericErrorMessageState(
      string dataKey_,
      Action okCallback_ = null) =>
      new MessageBox.SetupState(true)
      {
        charPose = "frown",
        btnState = MessageBox.ButtonState.CheckOnly,
        title = RPGData.LocString("error"),
        message = RPGData.LocString("generic_error_" + dataKey_),
        okCb = okCallback_
      };
  }
}
