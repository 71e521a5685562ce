/*
 * Opens a wide text-input dialog that adds a character limit and centered-or-left alignment to the
 * base input dialog. Push packs its arguments into a SetupState and hands it to UIManager, and the
 * object-typed Setup later applies the two extra fields to TextBox before the base setup runs.
 */
using UnityEngine;
public class GenericInputDialogWide : GenericInputDialog {
    //Static push method
    public static void Push(string title, string startingInput, string buttonText, int lengthLimit, bool center,
        System.Action<string> onClosed, System.Func<string, bool> validateInput = null,
        System.Action<string, System.Action> handleInput = null, System.Action onCancel = null) {
        var state = new GenericInputDialogWide.SetupState {
            title = title,
            startingInput = startingInput,
            buttonText = buttonText,
            onClosed = onClosed,
            validateInput = validateInput,
            handleInput = handleInput,
            lengthLimit = lengthLimit,
            center = center,
            onCancel = onCancel,
        };
        UIManager.Instance.PushDialog<GenericInputDialogWide>(state, null);
    }
    /// <summary>
    /// Extends the base state, so the base Setup can still read the shared fields.
    /// </summary>
    public class SetupState : GenericInputDialog.SetupState {
        public int lengthLimit;
        public bool center;
    }
    //Override setup method
    public override void Setup(object state, System.Action callback) {
        // Casting to this class's SetupState selects the overload below rather than calling this
        // override again.
        this.Setup(state as SetupState, callback);
    }
    protected void Setup(SetupState state, System.Action callback) {
        //Setup unique fields
        TextBox.MaxLength = state.lengthLimit;
        TextBox.TextAlignment = state.center ? TextAlignment.Center : TextAlignment.Left;
        //Call base setup method
        base.Setup(state, callback);
    }
}
