// Stands in for DOTween's Tween, Tweener and Sequence (DG.Tweening): working replacement; delay, ease, loops, pause/rewind, nested sequence timing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		public object id;
		public object target;
		internal TweenCallback onComplete, onUpdate;
		internal float delay, elapsedDelay, duration, position;
		internal Ease easeType = Ease.OutQuad;
		internal int loops = 1, loopIndex;
		internal LoopType loopType;
		internal bool isIndependentUpdate, isSpeedBased, autoKill = true;
		internal bool active = true, isPlaying = true, isComplete, startupDone;

		internal Tween()
		{
			DOTween.Add(this);
		}

		internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

		internal abstract void Startup();
		internal abstract void Render(float inLoop, int newLoopIndex, bool callbacks);
		internal abstract void ResetValues();

		internal void Advance(float deltaTime)
		{
			if (elapsedDelay < delay)
			{
				elapsedDelay += deltaTime;
				if (elapsedDelay < delay) return;
				deltaTime = elapsedDelay - delay;
				elapsedDelay = delay;
			}
			GotoPos(position + deltaTime, true);
		}

		internal void GotoPos(float to, bool callbacks)
		{
			if (!startupDone)
			{
				startupDone = true;
				Startup();
			}
			bool completing = to >= FullDuration;
			if (completing) to = FullDuration;
			position = to;
			int index = completing ? loops - 1 : duration > 0f ? (int)(to / duration) : 0;
			Render(completing ? duration : to - index * duration, index, callbacks);
			if (!active) return;
			DOTween.Call(onUpdate);
			if (completing && !isComplete)
			{
				isComplete = true;
				isPlaying = false;
				DOTween.Call(onComplete);
			}
		}

		internal void Reset()
		{
			if (startupDone) ResetValues();
			position = 0f;
			loopIndex = 0;
			isComplete = false;
		}

		internal bool DoComplete(bool withCallbacks)
		{
			if (!active || isComplete || loops < 0) return false;
			GotoPos(float.PositiveInfinity, withCallbacks);
			if (autoKill) Kill();
			return true;
		}

		internal virtual void MarkKilled()
		{
			active = false;
			isPlaying = false;
			DOTween.tweens.Remove(this);
		}

		public void Kill(bool complete = false)
		{
			if (!active) return;
			if (complete) DoComplete(false);
			if (active) MarkKilled();
		}

		public void Complete(bool withCallbacks = false)
		{
			DoComplete(withCallbacks);
		}

		public void Pause()
		{
			isPlaying = false;
		}

		public void Play()
		{
			if (active && !isComplete) isPlaying = true;
		}

		public void Rewind(bool includeDelay = true)
		{
			if (!active) return;
			isPlaying = false;
			Reset();
			if (includeDelay) elapsedDelay = 0f;
		}

		public bool IsPlaying()
		{
			return active && isPlaying;
		}

		public float ElapsedPercentage(bool includeLoops = true)
		{
			if (includeLoops) return FullDuration > 0f ? position / FullDuration : 1f;
			return duration > 0f ? (position - loopIndex * duration) / duration : 1f;
		}

		public CustomYieldInstruction WaitForCompletion()
		{
			return new WaitForTween(this);
		}

		sealed class WaitForTween : CustomYieldInstruction
		{
			readonly Tween tween;

			public WaitForTween(Tween tween)
			{
				this.tween = tween;
			}

			public override bool keepWaiting { get { return tween.active && !tween.isComplete; } }
		}
	}

	public abstract class Tweener : Tween
	{
	}

	public sealed class Sequence : Tween
	{
		sealed class Item
		{
			public float at;
			public Tween tween;
			public TweenCallback callback;
			public bool fired;
		}

		readonly List<Item> items = new List<Item>();
		float lastInsert;

		internal Sequence()
		{
		}

		public Sequence Append(Tween t)
		{
			return Insert(duration, t);
		}

		/// <summary>
		/// Joins at the start of the last tween inserted, so an interval or callback added after
		/// that tween does not move the join point. DOTween joins at the start of whichever tween,
		/// callback or interval was added last.
		/// </summary>
		public Sequence Join(Tween t)
		{
			return Insert(lastInsert, t);
		}

		public Sequence Insert(float atPosition, Tween t)
		{
			DOTween.tweens.Remove(t);
			t.isSpeedBased = false;
			items.Add(new Item { at = atPosition + t.delay, tween = t });
			lastInsert = atPosition;
			duration = Math.Max(duration, atPosition + t.delay + t.FullDuration);
			return this;
		}

		public Sequence AppendInterval(float interval)
		{
			duration += interval;
			return this;
		}

		public Sequence InsertCallback(float atPosition, TweenCallback callback)
		{
			items.Add(new Item { at = atPosition, callback = callback });
			duration = Math.Max(duration, atPosition);
			return this;
		}

		internal override void Startup()
		{
		}

		/// <summary>
		/// Each loop replays the items forward from the start, like a restart, whatever loopType
		/// holds. A DOTween Sequence set to Yoyo plays every other loop backwards.
		/// </summary>
		internal override void Render(float inLoop, int newLoopIndex, bool callbacks)
		{
			for (; loopIndex < newLoopIndex && active; loopIndex++)
			{
				RenderItems(duration, callbacks);
				ResetValues();
			}
			RenderItems(inLoop, callbacks);
		}

		void RenderItems(float p, bool callbacks)
		{
			for (int i = 0; i < items.Count && active; i++)
			{
				Item it = items[i];
				if (p < it.at) continue;
				if (it.tween != null)
				{
					if (!it.tween.isComplete) it.tween.GotoPos(p - it.at, callbacks);
				}
				else if (!it.fired)
				{
					it.fired = true;
					if (callbacks) DOTween.Call(it.callback);
				}
			}
		}

		internal override void ResetValues()
		{
			for (int i = items.Count - 1; i >= 0; i--)
			{
				items[i].fired = false;
				if (items[i].tween != null) items[i].tween.Reset();
			}
		}

		internal override void MarkKilled()
		{
			base.MarkKilled();
			foreach (Item it in items)
			{
				if (it.tween != null) it.tween.MarkKilled();
			}
		}
	}
}
