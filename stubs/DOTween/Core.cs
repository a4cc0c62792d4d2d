// Stands in for DOTween's core (DG.Tweening.Core: getter/setter delegates, the value tweener, easing, the hidden updater): working replacement.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	internal sealed class ValueTweener<T> : Tweener
	{
		readonly DOGetter<T> getter;
		readonly DOSetter<T> setter;
		readonly Func<T, T, float, T> lerp;
		readonly Func<T, T, float> distance;
		internal Func<T, T> resolveEnd;
		T startValue, endValue;

		internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, float> distance)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
			this.lerp = lerp;
			this.distance = distance;
		}

		internal override void Startup()
		{
			startValue = getter();
			if (resolveEnd != null) endValue = resolveEnd(startValue);
			if (isSpeedBased) duration = distance(startValue, endValue) / duration;
		}

		internal override void Render(float inLoop, int newLoopIndex, bool callbacks)
		{
			loopIndex = newLoopIndex;
			float t = duration > 0f ? inLoop / duration : 1f;
			if (loopType == LoopType.Yoyo && (newLoopIndex & 1) == 1) t = 1f - t;
			Apply(t);
		}

		internal override void ResetValues()
		{
			Apply(0f);
		}

		void Apply(float t)
		{
			setter(t >= 1f ? endValue : t <= 0f ? startValue : lerp(startValue, endValue, EaseManager.Evaluate(easeType, t)));
		}
	}

	internal static class EaseManager
	{
		internal static float Evaluate(Ease ease, float t)
		{
			const float Pi = MathF.PI;
			float u = 1f - t;
			switch (ease)
			{
				case Ease.InSine: return 1f - MathF.Cos(t * Pi / 2f);
				case Ease.OutSine: return MathF.Sin(t * Pi / 2f);
				case Ease.InOutSine: return 0.5f * (1f - MathF.Cos(Pi * t));
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return 1f - u * u;
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * u * u;
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: return 1f - u * u * u;
				case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * u * u * u;
				case Ease.InQuart: return t * t * t * t;
				case Ease.InQuint: return t * t * t * t * t;
				case Ease.InExpo: return t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
				case Ease.OutCirc: return MathF.Sqrt(1f - u * u);
				case Ease.InElastic: return t <= 0f || t >= 1f ? t : -MathF.Pow(2f, 10f * (t - 1f)) * MathF.Sin((t - 1.075f) * 2f * Pi / 0.3f);
				case Ease.OutElastic: return t <= 0f || t >= 1f ? t : MathF.Pow(2f, -10f * t) * MathF.Sin((t - 0.075f) * 2f * Pi / 0.3f) + 1f;
				case Ease.OutBounce:
					if (t < 1f / 2.75f) return 7.5625f * t * t;
					if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
					if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
					t -= 2.625f / 2.75f;
					return 7.5625f * t * t + 0.984375f;
				// Eases not listed here run linear, unlike DOTween, which gives every Ease its own
				// curve.
				default: return t;
			}
		}
	}

	public sealed class DOTweenComponent : MonoBehaviour, IDOTweenInit
	{
		void Update()
		{
			DOTween.Update();
		}

		public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity)
		{
			DOTween.tweens.Capacity = Math.Max(DOTween.tweens.Capacity, tweenersCapacity + sequencesCapacity);
			return this;
		}
	}
}

namespace DG.Tweening.Core.Enums
{
}

namespace DG.Tweening.Plugins
{
}

namespace DG.Tweening.Plugins.Options
{
}
