// Stand-in for Audio Toolkit's AudioController (not rebuilt: there is no audio device): a sound started is kept, with its
// volume, pitch and delay, among the playing ones until it is stopped; nothing is heard.
using System.Collections.Generic;

public class AudioObject
{
    public string audioID;
    public float volume = 1f;
    public float pitch = 1f;
    public float delay;

    public bool IsPlaying() { return AudioController.Playing.Contains(this); }

    public void Stop() { AudioController.Playing.Remove(this); }
}

public class AudioController
{
    public static readonly List<AudioObject> Playing = new List<AudioObject>();

    public static AudioObject Play(string audioID) { return Play(audioID, 1f); }

    public static AudioObject Play(string audioID, float volume, float delay = 0f)
    {
        var sound = new AudioObject { audioID = audioID, volume = volume, delay = delay };
        Playing.Add(sound);
        return sound;
    }

    /// <summary>Stops every playing sound of that ID; false when none played.</summary>
    public static bool Stop(string audioID) { return Playing.RemoveAll(s => s.audioID == audioID) > 0; }
}
