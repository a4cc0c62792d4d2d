// UnityEngine.Animator: plain stand-in holding its playback speed; no animation is played.
namespace UnityEngine
{
	public class Animator : Behaviour
	{
		public float speed { get; set; } = 1f;
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
	}
}
