// Stands in for DOTween's DOTween, DOVirtual, settings enums and delegates (DG.Tweening): working replacement; tweens run on the UnityEngine stand-in's frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, InQuint, InExpo, OutCirc, InElastic, OutElastic, OutBounce }
	public enum LoopType { Restart, Yoyo }
	public enum UpdateType { Normal }
	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
	public enum PathType { CatmullRom }
	public enum PathMode { Ignore }
	public enum LogBehaviour { Default }

	public interface IDOTweenInit
	{
		IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
	}

	public static class DOTween
	{
		internal static readonly List<Tween> tweens = new List<Tween>();
		internal static bool safeMode = true;
		static DOTweenComponent instance;

		/// <summary>
		/// recycleAllByDefault and logBehaviour are ignored in this stub; in DOTween the first lets
		/// killed tweens be reused from a pool and the second sets how much DOTween logs.
		/// </summary>
		public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
		{
			if (useSafeMode != null) safeMode = useSafeMode.Value;
			return Component();
		}

		static DOTweenComponent Component()
		{
			if (instance == null)
			{
				GameObject go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<DOTweenComponent>();
			}
			return instance;
		}

		internal static void Add(Tween t)
		{
			Component();
			tweens.Add(t);
		}

		public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
		{
			return Float(null, () => startValue, setter, endValue, duration);
		}

		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return Vector(null, getter, setter, endValue, duration);
		}

		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			return Float(null, () => getter().a, a => { Color c = getter(); c.a = a; setter(c); }, endValue, duration);
		}

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		public static int Kill(object targetOrId, bool complete = false)
		{
			return Filter(targetOrId, null, t => { t.Kill(complete); return true; });
		}

		public static int KillAll(bool complete = false, params object[] idsOrTargetsToExclude)
		{
			return Filter(null, idsOrTargetsToExclude, t => { t.Kill(complete); return true; });
		}

		public static int Complete(object targetOrId, bool withCallbacks = false)
		{
			return Filter(targetOrId, null, t => t.DoComplete(withCallbacks));
		}

		public static bool IsTweening(object targetOrId)
		{
			return Filter(targetOrId, null, t => true) > 0;
		}

		static int Filter(object match, object[] exclude, Func<Tween, bool> operation)
		{
			int count = 0;
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active || (match != null && !Matches(t, match)) || (exclude != null && Array.Exists(exclude, o => Matches(t, o)))) continue;
				if (operation(t)) count++;
			}
			return count;
		}

		static bool Matches(Tween t, object idOrTarget)
		{
			return idOrTarget.Equals(t.id) || idOrTarget.Equals(t.target);
		}

		internal static void Update()
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active || !t.isPlaying) continue;
				t.Advance(t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
				if (t.isComplete && t.autoKill) t.Kill();
			}
		}

		internal static void Call(TweenCallback callback)
		{
			if (callback == null) return;
			if (!safeMode) { callback(); return; }
			try { callback(); }
			catch (Exception e) { Debug.LogWarning("An error inside a tween callback was taken care of > " + e); }
		}

		internal static ValueTweener<float> Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => Math.Abs(b - a)) { target = target };
		}

		internal static ValueTweener<Vector3> Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return new ValueTweener<Vector3>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, Vector3.Distance) { target = target };
		}
	}

	public static class DOVirtual
	{
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			return DOTween.Sequence().AppendInterval(delay).OnComplete(callback).SetUpdate(ignoreTimeScale);
		}

		public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType)
		{
			return from + (to - from) * EaseManager.Evaluate(easeType, lifetimePercentage);
		}
	}
}
