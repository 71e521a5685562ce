/*
 * Declares a dialog type that adds nothing to DialogBase's behaviour.
 */
using UnityEngine;

public class PVPDialog : DialogBase {
}
