using UnityEngine;

/// <summary>
/// A glow behind a button that pulses while it is shown.
/// </summary>
public class ButtonGlow : MonoBehaviour
{
    public float Period = 1.5f;
    public float MinOpacity = 0.3f;

    float _started = -1f;

    public void Play()
    {
        _started = Time.time;
    }

    public void Stop()
    {
        _started = -1f;
        GetComponent<dfControl>().Opacity = 1f;
    }

    void Update()
    {
        if (_started < 0f)
            return;
        var phase = (Time.time - _started) / Period * 2f * Mathf.PI;
        GetComponent<dfControl>().Opacity = Mathf.Lerp(MinOpacity, 1f, 0.5f + 0.5f * (float)System.Math.Cos(phase));
    }
}
