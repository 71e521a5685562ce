// Stand-in for Audio Toolkit's AudioController: no audio device, plays nothing.
public class AudioController
{
    public static void Play(string audioID) { }
}
