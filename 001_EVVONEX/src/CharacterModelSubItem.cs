using UnityEngine;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// A hero's 3D model standing at an anchor of a background scene, built from its proto's UX.
/// </summary>
public class CharacterModelSubItem : MonoBehaviour
{
    public GameObject CharacterPosition;
    public GameObject CharacterParent;

    public ScriptableUXObject mCharacterModel;

    /// <summary>
    /// Replaces the model shown by the proto's, at the given scale; the effects named "evolve" or
    /// "intro" play once it stands there.
    /// </summary>
    public void SetCharacterModelFromProtoData(ProtoCharacter proto_, float scale_, bool visible_, bool evolving_)
    {
        if (mCharacterModel != null)
        {
            mCharacterModel.Destroy();
            mCharacterModel = null;
        }
        if (proto_ == null || proto_.UX == null)
            return;
        var model = mCharacterModel = new ScriptableUXObject(EVVONEX.Hammer.Hammer.UX.Manager, proto_.UX);
        model.OnStart = () =>
        {
            var go = model.GameObject;
            go.transform.parent = CharacterParent.transform;
            go.transform.position = CharacterPosition.transform.position;
            go.transform.rotation = CharacterPosition.transform.rotation;
            go.transform.localScale = new Vector3(scale_, scale_, scale_);
            go.SetActive(visible_);
            Execute(evolving_ ? "evolve" : "intro");
        };
    }

    /// <summary>
    /// Runs one of the model's named effects, once the model has started.
    /// </summary>
    public void Execute(string name_)
    {
        var model = mCharacterModel;
        if (model != null && model.GetNamedEffect(name_) != null)
            model.OnStart = () => model.Execute(name_);
    }

    public void PlaySceneEffect(string name_)
    {
        Execute(name_);
    }

    void OnDestroy()
    {
        if (mCharacterModel != null)
            mCharacterModel.Destroy();
    }
}
