// Stands in for Unity's audio (AudioSource, AudioClip, AudioListener): they keep their settings and play silently for the clip's length.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
		public int samples => (int)(length * frequency);
		public int frequency { get; internal set; } = 44100;
		public int channels { get; internal set; } = 2;
		public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
		public bool LoadAudioData() => true;
		public bool UnloadAudioData() => true;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { m_Name = name, length = (float)lengthSamples / frequency, channels = channels, frequency = frequency };
	}
	public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

	public class AudioSource : Behaviour
	{
		float m_Start = -1, m_PauseAt = -1;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;
		public float spatialBlend { get; set; }
		public bool ignoreListenerPause { get; set; }
		public bool ignoreListenerVolume { get; set; }
		float Elapsed => m_PauseAt >= 0 ? m_PauseAt : Time.time - m_Start;
		public bool isPlaying => m_Start >= 0 && m_PauseAt < 0 && clip != null && (loop || Elapsed < clip.length / Mathf.Max(pitch, 0.01f));
		public float time
		{
			get { return m_Start < 0 || clip == null || clip.length <= 0 ? 0 : Elapsed % clip.length; }
			set { m_Start = Time.time - value; }
		}
		public void Play() { m_Start = Time.time; m_PauseAt = -1; }
		public void Play(ulong delay) => Play();
		public void PlayDelayed(float delay) { m_Start = Time.time + delay; m_PauseAt = -1; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { m_Start = -1; m_PauseAt = -1; }
		public void Pause() { if (m_Start >= 0 && m_PauseAt < 0) m_PauseAt = Elapsed; }
		public void UnPause() { if (m_PauseAt >= 0) { m_Start = Time.time - m_PauseAt; m_PauseAt = -1; } }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
