// Stands in for Unity's audio (AudioSource, AudioClip): a source keeps its settings and plays silently for its clip's length.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		float m_Start = -1;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying => m_Start >= 0 && clip != null && (loop || Time.time - m_Start < clip.length);
		public float time => m_Start < 0 || clip == null || clip.length <= 0 ? 0 : (Time.time - m_Start) % clip.length;
		public void Play() { m_Start = Time.time; }
		public void Stop() { m_Start = -1; }
	}
}
