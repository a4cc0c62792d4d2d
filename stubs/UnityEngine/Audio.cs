// UnityEngine AudioSource and AudioClip: plain stand-in; nothing is heard, a source counts as playing for its clip's length (or until stopped when looping).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		bool playing;
		float startTime;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get { return playing && clip != null && (loop || (Time.unscaledTime - startTime) * Mathf.Abs(pitch) < clip.length); } }
		public void Play() { playing = true; startTime = Time.unscaledTime; }
		public void Stop() { playing = false; }
	}
}
