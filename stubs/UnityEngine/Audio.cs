// Stands in for UnityEngine.AudioClip, AudioSource and AudioListener: playback state only, nothing is heard.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public sealed class AudioSource : Behaviour
	{
		float startedAt = -1;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1;
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float time { get { return isPlaying ? Time.now - startedAt : 0; } }
		public bool isPlaying { get { return startedAt >= 0 && clip != null && (loop || Time.now - startedAt < clip.length); } }
		public void Play() { startedAt = Time.now; }
		public void Pause() { startedAt = -1; }
		public void Stop() { startedAt = -1; }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1;
	}
}
