using System.Collections.Generic;

/// <summary>
/// The game's sounds: one-shot sounds and the ambient loop go to the audio toolkit's controller; the sound
/// banks (audio controllers) are counted so a bank stays loaded while any user holds it.
/// </summary>
public static class BFAudioManager
{
	static readonly Dictionary<string, int> _controllers = new Dictionary<string, int>();
	static string _ambient, _previousAmbient;


	/// <param name="delay_">Seconds the toolkit waits before the sound starts.</param>
	/// <returns>The sound started; null for no name.</returns>
	public static AudioObject PlaySound(string name_, float delay_ = 0f, float volume_ = 1f, float pitch_ = 1f)
	{
		if (string.IsNullOrEmpty(name_)) return null;
		var sound = AudioController.Play(name_, volume_, delay_);
		if (sound != null) sound.pitch = pitch_;
		return sound;
	}

	public static void LoadAudioController(string name_)
	{
		int count;
		_controllers.TryGetValue(name_, out count);
		_controllers[name_] = count + 1;
	}

	public static void UnloadAudioController(string name_)
	{
		int count;
		if (!_controllers.TryGetValue(name_, out count)) return;
		if (count <= 1) _controllers.Remove(name_);
		else _controllers[name_] = count - 1;
	}

	/// <summary>Starts the ambient loop, remembering the one it replaces.</summary>
	public static void SetAmbientSoundTo(string name_, float fadeOut_ = 0f, float fadeIn_ = 0f)
	{
		if (name_ == _ambient) return;
		_previousAmbient = _ambient;
		_ambient = name_;
		PlaySound(name_);
	}

	/// <summary>Goes back to the ambient loop that played before the last change.</summary>
	public static void SetAmbientSoundToPrevious(float fade_ = 0f)
	{
		SetAmbientSoundTo(_previousAmbient, fade_, fade_);
	}
}
