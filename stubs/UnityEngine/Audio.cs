// Stands in for UnityEngine.AudioClip, AudioSource and AudioListener: nothing is heard.
namespace UnityEngine
{
	public sealed class AudioClip : Object { }

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public void Play() { }
		public void Stop() { }
	}

	public sealed class AudioListener : Behaviour { }
}
