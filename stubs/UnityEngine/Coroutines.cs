// UnityEngine coroutine types (Coroutine, yield instructions, AsyncOperation): plain stand-in, resumed by FrameLoop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		/// <summary>
		/// The wait is counted from construction, so an instance made before it is yielded waits
		/// less, and once its time has passed it never waits again. Unity starts counting at the
		/// first check and resets after it ends, so one instance can be reused.
		/// </summary>
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	// A running routine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool finished, atEndOfFrame;
		object waitFor;
		int yieldFrame;
		float resumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool Ready(bool endOfFrame)
		{
			if (finished || atEndOfFrame != endOfFrame || (!endOfFrame && Time.frameCount <= yieldFrame)) return false;
			if (waitFor is WaitForSeconds) return Time.time >= resumeTime;
			if (waitFor is Coroutine c) return c.finished;
			if (waitFor is AsyncOperation op) return op.isDone;
			return true;
		}

		internal void Advance()
		{
			while (!finished)
			{
				IEnumerator top = stack.Peek();
				bool more = false;
				if (!FrameLoop.Guard(() => more = top.MoveNext())) finished = true;
				if (finished) return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count > 0) continue;
					finished = true;
					// As in Unity, a routine waiting for this one resumes at once.
					foreach (Coroutine waiter in FrameLoop.coroutines.ToArray())
					{
						if (waiter.waitFor == this && !waiter.finished && !waiter.owner.destroyed) waiter.Advance();
					}
					return;
				}
				object current = top.Current;
				if (current is IEnumerator nested && !(current is Coroutine))
				{
					stack.Push(nested);
					continue;
				}
				waitFor = current;
				yieldFrame = Time.frameCount;
				atEndOfFrame = current is WaitForEndOfFrame;
				if (current is WaitForSeconds w) resumeTime = Time.time + w.seconds;
				return;
			}
		}
	}
}
