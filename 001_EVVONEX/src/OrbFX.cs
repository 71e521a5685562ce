using UnityEngine;

/// <summary>
/// The tutorial orb: an effect object attached to it and a gentle up-and-down bob.
/// </summary>
public class OrbFX : MonoBehaviour
{
    public float BobHeight = 4f;
    public float BobPeriod = 2f;

    GameObject _fx;
    bool _bobbing;
    float _started;
    Vector3 _origin;

    public void setFX(GameObject fx_)
    {
        if (_fx != null)
            Destroy(_fx);
        _fx = fx_ != null ? Instantiate(fx_, transform) : null;
    }

    /// <summary>
    /// Only bobs: the effect is hidden.
    /// </summary>
    public void OnlyBob()
    {
        if (_fx != null)
            _fx.SetActive(false);
        var control = GetComponent<dfControl>();
        _origin = control != null ? control.RelativePosition : transform.localPosition;
        _started = Time.time;
        _bobbing = true;
    }

    void Update()
    {
        if (!_bobbing)
            return;
        var offset = BobHeight * (float)System.Math.Sin((Time.time - _started) / BobPeriod * 2f * Mathf.PI);
        var control = GetComponent<dfControl>();
        if (control != null)
            control.RelativePosition = _origin + new Vector3(0f, offset, 0f);
        else
            transform.localPosition = _origin + new Vector3(0f, offset, 0f);
    }
}
